/*
 * Round-trips containers built in memory through write and read, with one fixed random key
 * returned for both header and data. The tests check names, streams, lengths and the directory
 * hash after reading, and reading the header without a key. They also cover the server copy
 * without file data, rejection of a wrong key or altered bytes, cancellation from progress,
 * envelopes, the compress/hash/encrypt filter chain, thread-pool disposal and the OFB cipher. File
 * data is opened later against the same stream the container was read from.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Container.Details;
using Obrabex.Sdx.Container.Streams;
using Xunit;

public class ContainerTests
{
	class Keys : IKeyRetrieval
	{
		readonly Secret _key;
		public Keys(Secret key) { _key = key; }
		/// <summary>
		/// Hands out a copy of the same key for data and header, so each caller gets its own
		/// `Secret`.
		/// </summary>
		public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) { return _key.Copy(); }
		public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) { return _key.Copy(); }
	}

	class CancelAfterFirstRead : IProgressUpdate
	{
		/// <summary>
		/// Cancels as soon as any progress report is in the Reading state.
		/// </summary>
		public bool ShouldCancel(ProgressInfo p) { return p.State == ContainerOperationState.Reading; }
	}

	/// <summary>
	/// A new random 32-byte key for each run, shared by every test in the class.
	/// </summary>
	static readonly Secret Key = Secret.FromRandomBytes(32);
	/// <summary>
	/// 5000 copies of a 24-byte phrase make 120,000 bytes, highly repetitive and so easy to
	/// compress.
	/// </summary>
	static readonly byte[] Body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Dear all, see attached. ", 5000)));

	/// <summary>
	/// Disposes the stream it is given once it has been copied out.
	/// </summary>
	static byte[] ReadAll(Stream s)
	{
		using (s)
		{
			var ms = new MemoryStream();
			s.CopyTo(ms);
			return ms.ToArray();
		}
	}

	/// <summary>
	/// Builds MessageBody.eml with a default stream and a named Zone.Identifier stream, plus
	/// docs/a.txt holding 1000 zero bytes. All of them use the default contents algorithm with the
	/// given compression.
	/// </summary>
	static IContainer NewContainer(CompressionAlgorithmId compression)
	{
		var c = ContainerFactory.Create();
		c.MediaLabel = "JD-240305-140709";
		c.SDXParameters = new SDXParameters { MediaId = Guid.NewGuid(), OrganizationId = Guid.NewGuid(), ServerName = "server" };
		c.KeyRetrieval = new Keys(Key);
		var alg = c.DefaultContentsAlgorithm;
		alg.CompressionId = compression;
		var body = c.Root.CreateFile("MessageBody.eml", true);
		body.AddStream(null, Body, alg);
		body.AddStream("Zone.Identifier", Encoding.ASCII.GetBytes("[ZoneTransfer]"), alg);
		c.Root.CreateSubdirectory("docs", null).CreateFile("a.txt", true).AddStream(null, new byte[1000], alg);
		return c;
	}

	static byte[] Write(IContainer c, ContainerWriteOptions options = ContainerWriteOptions.Default)
	{
		var ms = new MemoryStream();
		c.Write(null, ms, options);
		return ms.ToArray();
	}

	/// <summary>
	/// The key may be null; the header-only read and the envelope read below pass null.
	/// </summary>
	static IContainer Read(byte[] data, Secret key, ContainerReadOptions options = ContainerReadOptions.None)
	{
		var c = ContainerFactory.Create();
		c.KeyRetrieval = new Keys(key);
		c.Read(new MemoryStream(data), options);
		return c;
	}

	[Theory]
	[InlineData(CompressionAlgorithmId.GZip)]
	[InlineData(CompressionAlgorithmId.LZMA)]
	public void WrittenContainerReadsBackWithNodesStreamsAndDirectoryHash(CompressionAlgorithmId compression)
	{
		var written = NewContainer(compression);
		byte[] data = Write(written);

		// Kept so that file streams can be opened against it after the read.
		var stream = new MemoryStream(data);
		var c = ContainerFactory.Create();
		c.KeyRetrieval = new Keys(Key);
		c.Read(stream, ContainerReadOptions.None);

		Assert.Equal("JD-240305-140709", c.MediaLabel);
		Assert.Equal(written.SDXParameters.MediaId, c.SDXParameters.MediaId);
		Assert.Equal(written.CustomData, c.CustomData);
		// Entries come out depth-first, in the order they were created: the subdirectory comes
		// before its file.
		Assert.Equal(new[] { "MessageBody.eml", "docs", "a.txt" }, c.Root.EntriesRecursive.Select(n => n.Name));
		// A lowercase name still finds "MessageBody.eml", so lookup by name ignores case.
		var body = c.Root.FindChild("messagebody.eml").ToFile();
		Assert.Same(body, c.Find(body.NodeId));
		// 120,000, the size before compression.
		Assert.Equal(Body.Length, body.LengthUncompressed);
		Assert.Equal(Body, ReadAll(body.FindStream(null).Open(stream, true)));
		Assert.Equal("[ZoneTransfer]", Encoding.ASCII.GetString(ReadAll(body.FindStream("Zone.Identifier").Open(stream, true))));
		var a = c.Root.FindChild("docs").ToDirectory().FindChild("a.txt");
		Assert.Equal(new byte[1000], ReadAll(a.FindStream().Open(stream, true)));
		// The hash over the read directory must match the hash over the one that was written.
		Assert.Equal(written.CalculateDirectoryHash(HashAlgorithmId.Sha256), c.CalculateDirectoryHash(HashAlgorithmId.SHA256));
	}

	[Fact]
	public void HeaderOnlyReadNeedsNoKeyAndServerCopyHoldsTheDirectoryWithoutData()
	{
		var c = NewContainer(CompressionAlgorithmId.GZip);
		// The label is readable with no key, so it lies outside the protected part of the
		// container.
		Assert.Equal("JD-240305-140709", Read(Write(c), null, ContainerReadOptions.ReadHeaderOnly).MediaLabel);

		c.DefaultContentsAlgorithm = c.HeaderProtectionAlgorithm = AlgorithmId.PlainText;
		c.KeyRetrieval = null;
		byte[] server = Write(c, ContainerWriteOptions.WriteForServer);
		// The body alone is 120,000 bytes, so under 1000 shows that file data is left out of the
		// server copy.
		Assert.True(server.Length < 1000);
		var read = ContainerFactory.Create();
		read.Read(new MemoryStream(server));
		// `Entries` lists only the top level, unlike `EntriesRecursive` above.
		Assert.Equal(new[] { "MessageBody.eml", "docs" }, read.Root.Entries.Select(n => n.Name));
	}

	[Fact]
	public void WrongKeyAndTamperedDirectoryAreRejected()
	{
		byte[] data = Write(NewContainer(CompressionAlgorithmId.GZip));
		// A wrong key is reported as corruption, not as a cryptographic error.
		Assert.Throws<ContainerCorruptedException>(() => Read(data, Secret.FromRandomBytes(32)));
		// Flips one bit 20 bytes from the end. Reading with the right key must still fail, so the
		// failure comes from the altered byte.
		data[data.Length - 20] ^= 1;
		Assert.Throws<ContainerCorruptedException>(() => Read(data, Key));
	}

	[Fact]
	public void TamperedFileDataFailsTheHashCheck()
	{
		// No compression, so a byte offset lands directly in the body's encrypted data.
		var c = NewContainer(CompressionAlgorithmId.None);
		byte[] data = Write(c);
		// Skips 9 bytes, then a 4-byte length read at offset 9, then that many bytes. For example,
		// a length of 200 puts the start at 213.
		int bodyStart = 9 + 4 + BitConverter.ToInt32(data, 9);
		data[bodyStart + 16 + 100] ^= 1; // past the encrypted IV, inside MessageBody.eml
		var stream = new MemoryStream(data);
		// The read itself succeeds; the altered data is caught only when the stream is read
		// through.
		var read = Read(data, Key);
		Assert.Throws<ContainerCorruptedException>(() => ReadAll(read.Root.FindChild("MessageBody.eml").FindStream(null).Open(stream, true)));
	}

	[Fact]
	public void CancelFromProgressStopsTheWrite()
	{
		var c = NewContainer(CompressionAlgorithmId.GZip);
		c.ProgressUpdate = new CancelAfterFirstRead();
		// The write gives the progress callback a Reading report, and the cancellation surfaces as
		// `OperationCanceledException`.
		Assert.Throws<OperationCanceledException>(() => Write(c));
	}

	[Theory]
	[InlineData(2048)] // the data ends on a sector boundary
	[InlineData(1500)]
	public void EnvelopeOpensToTheOriginalContainer(int dataSize)
	{
		var plain = new MemoryStream();
		// A plain container is written by hand: a chunk header, then the unencrypted header, then
		// seeded random bytes, so the data is the same on every run.
		new DataChunkHeader { Type = ChunkType.UnencryptedHeader }.Write(plain);
		new ContainerUnencryptedHeader { MediaLabel = "label", CustomData = new byte[16] }.Write(plain);
		var rest = new byte[dataSize];
		new Random(1).NextBytes(rest);
		plain.Write(rest, 0, rest.Length);
		plain.Position = 0;

		var envelopeKey = Secret.FromRandomBytes(32).Protect();
		var enveloped = new MemoryStream();
		var processor = new StreamProcessor();
		processor.Add(new EnvelopeEncryptFilter(new byte[] { 1, 2, 3 }, envelopeKey, EncryptionAlgorithmId.Aes256Cbc));
		processor.Process(null, plain, enveloped);
		enveloped.Position = 0;

		// Reading with no key and package access only still yields the envelope data.
		Assert.Equal(new byte[] { 1, 2, 3 }, Read(enveloped.ToArray(), null, ContainerReadOptions.SDXPackageAccessOnly).EnvelopeData);
		// Opening the envelope with the same key gives back the exact original bytes.
		Assert.Equal(plain.ToArray(), ReadAll(ContainerFactory.OpenEnvelope(envelopeKey, enveloped, false)));
	}

	[Fact]
	public void FilterChainRoundTripsAndRejectsAWrongHash()
	{
		var alg = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.GZip, EncryptionAlgorithmId.Aes128Cbc);
		var key = Secret.FromRandomBytes(16);
		// Compresses and hashes first, then encrypts. Reading reverses the order: decrypt, then
		// decompress and check the hash.
		var hashFilter = new CompressAndHashFilter(4096, alg);
		var processor = new StreamProcessor();
		processor.Add(hashFilter);
		processor.Add(new EncryptorFilter(4096, alg.EncryptionId, key));
		var stored = new MemoryStream();
		processor.Process(null, new MemoryStream(Body), stored);

		Func<byte[], Stream> open = hash => new ConnectionOutputStream(null, 4096, 1024, new MemoryStream(stored.ToArray()), false,
			new SimpleCancelTrigger(new System.Threading.ManualResetEvent(false)),
			new DecryptorFilter(4096, alg.EncryptionId, key), new DecompressAndHashFilter(4096, alg, hash));
		Assert.Equal(Body, ReadAll(open(hashFilter.InputDataProperties.Hash)));
		// A zeroed hash the length of a SHA-256 digest differs from the computed one, so the read
		// is rejected.
		Assert.Throws<ContainerCorruptedException>(() => ReadAll(open(new byte[32])));
	}
	[Fact]
	public void ThreadPoolDisposes_AfterATaskThatFailedWasJoined()
	{
		var pool = new StreamThreadPool(2);
		var failed = pool.RunThread(() => { throw new InvalidOperationException(); });
		// `Join` rethrows the exception the task threw.
		Assert.Throws<InvalidOperationException>(() => failed.Join());
		pool.Dispose();
		// After `Dispose`, the pool refuses new work.
		Assert.Throws<ObjectDisposedException>(() => pool.RunThread(() => { }));
	}

	[Fact]
	public void Aes256OfbContainerReadsBack_AndItsCipherIsOfb()
	{
		// NIST SP 800-38A F.4.5 (OFB-AES256.Encrypt), cut to 60 bytes: OFB has no padding, so the last block stays short.
		var key = CryptoUtil.FromHex("603deb1015ca71be2b73aef0857d77811f352c073b6108d72d9810a30914dff4");
		var iv = CryptoUtil.FromHex("000102030405060708090a0b0c0d0e0f");
		// 60 bytes are three full 16-byte blocks plus 12, so the final block is short.
		var plain = CryptoUtil.FromHex("6bc1bee22e409f96e93d7e117393172aae2d8a571e03ac9c9eb76fac45af8e5130c81c46a35ce411e5fbc1191a0a52eff69f2445df4f9b17ad2b417be66c3710").Take(60).ToArray();
		var cipher = CryptoUtil.FromHex("dc7e84bfda79164b7ecd8486985d38604febdc6740d20b3ac88f6ad82a4fb08d71ab47a086e86eedf39d1c5bba97c4080126141d67f37be8538f5a8be740e484").Take(60).ToArray();
		using (var ofb = AlgorithmId.CreateCryptor(EncryptionAlgorithmId.Aes256Ofb))
		{
			// Each transform gets its own clone of the key bytes.
			using (var t = CryptoUtil.CreateCryptor(ofb, true, Secret.FromByteArray((byte[])key.Clone()), iv))
				Assert.Equal(cipher, t.TransformFinalBlock(plain, 0, plain.Length));
			using (var t = CryptoUtil.CreateCryptor(ofb, false, Secret.FromByteArray((byte[])key.Clone()), iv))
				Assert.Equal(plain, t.TransformFinalBlock(cipher, 0, cipher.Length));
		}

		// The large-file storage algorithm of 051's upload task, for the header and the contents.
		var c = NewContainer(CompressionAlgorithmId.None);
		// SHA-512, no compression, AES-256 in OFB mode, used here for the header and the new file.
		var lft = new AlgorithmId(HashAlgorithmId.Sha512, CompressionAlgorithmId.Uncompressed, EncryptionAlgorithmId.Aes256Ofb);
		c.HeaderProtectionAlgorithm = c.DefaultContentsAlgorithm = lft;
		// The 60-byte payload checks that a short last block survives the container path as well.
		c.Root.CreateFile("nist.bin", true).AddStream(null, plain, lft);
		var data = Write(c);
		var stream = new MemoryStream(data);
		var read = Read(data, Key);
		Assert.Equal(plain, ReadAll(read.Root.FindChild("nist.bin").ToFile().FindStream(null).Open(stream, true)));
		// The body was added with the algorithm set in `NewContainer`, and it still reads back
		// when the header uses OFB.
		Assert.Equal(Body, ReadAll(read.Root.FindChild("MessageBody.eml").ToFile().FindStream(null).Open(stream, true)));
	}
}
