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
		public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) { return _key.Copy(); }
		public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) { return _key.Copy(); }
	}

	class CancelAfterFirstRead : IProgressUpdate
	{
		public bool ShouldCancel(ProgressInfo p) { return p.State == ContainerOperationState.Reading; }
	}

	static readonly Secret Key = Secret.FromRandomBytes(32);
	static readonly byte[] Body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Dear all, see attached. ", 5000)));

	static byte[] ReadAll(Stream s)
	{
		using (s)
		{
			var ms = new MemoryStream();
			s.CopyTo(ms);
			return ms.ToArray();
		}
	}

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

		var stream = new MemoryStream(data);
		var c = ContainerFactory.Create();
		c.KeyRetrieval = new Keys(Key);
		c.Read(stream, ContainerReadOptions.None);

		Assert.Equal("JD-240305-140709", c.MediaLabel);
		Assert.Equal(written.SDXParameters.MediaId, c.SDXParameters.MediaId);
		Assert.Equal(written.CustomData, c.CustomData);
		Assert.Equal(new[] { "MessageBody.eml", "docs", "a.txt" }, c.Root.EntriesRecursive.Select(n => n.Name));
		var body = c.Root.FindChild("messagebody.eml").ToFile();
		Assert.Same(body, c.Find(body.NodeId));
		Assert.Equal(Body.Length, body.LengthUncompressed);
		Assert.Equal(Body, ReadAll(body.FindStream(null).Open(stream, true)));
		Assert.Equal("[ZoneTransfer]", Encoding.ASCII.GetString(ReadAll(body.FindStream("Zone.Identifier").Open(stream, true))));
		var a = c.Root.FindChild("docs").ToDirectory().FindChild("a.txt");
		Assert.Equal(new byte[1000], ReadAll(a.FindStream().Open(stream, true)));
		Assert.Equal(written.CalculateDirectoryHash(HashAlgorithmId.Sha256), c.CalculateDirectoryHash(HashAlgorithmId.SHA256));
	}

	[Fact]
	public void HeaderOnlyReadNeedsNoKeyAndServerCopyHoldsTheDirectoryWithoutData()
	{
		var c = NewContainer(CompressionAlgorithmId.GZip);
		Assert.Equal("JD-240305-140709", Read(Write(c), null, ContainerReadOptions.ReadHeaderOnly).MediaLabel);

		c.DefaultContentsAlgorithm = c.HeaderProtectionAlgorithm = AlgorithmId.PlainText;
		c.KeyRetrieval = null;
		byte[] server = Write(c, ContainerWriteOptions.WriteForServer);
		Assert.True(server.Length < 1000);
		var read = ContainerFactory.Create();
		read.Read(new MemoryStream(server));
		Assert.Equal(new[] { "MessageBody.eml", "docs" }, read.Root.Entries.Select(n => n.Name));
	}

	[Fact]
	public void WrongKeyAndTamperedDirectoryAreRejected()
	{
		byte[] data = Write(NewContainer(CompressionAlgorithmId.GZip));
		Assert.Throws<ContainerCorruptedException>(() => Read(data, Secret.FromRandomBytes(32)));
		data[data.Length - 20] ^= 1;
		Assert.Throws<ContainerCorruptedException>(() => Read(data, Key));
	}

	[Fact]
	public void TamperedFileDataFailsTheHashCheck()
	{
		var c = NewContainer(CompressionAlgorithmId.None);
		byte[] data = Write(c);
		int bodyStart = 9 + 4 + BitConverter.ToInt32(data, 9);
		data[bodyStart + 16 + 100] ^= 1; // past the encrypted IV, inside MessageBody.eml
		var stream = new MemoryStream(data);
		var read = Read(data, Key);
		Assert.Throws<ContainerCorruptedException>(() => ReadAll(read.Root.FindChild("MessageBody.eml").FindStream(null).Open(stream, true)));
	}

	[Fact]
	public void CancelFromProgressStopsTheWrite()
	{
		var c = NewContainer(CompressionAlgorithmId.GZip);
		c.ProgressUpdate = new CancelAfterFirstRead();
		Assert.Throws<OperationCanceledException>(() => Write(c));
	}

	[Theory]
	[InlineData(2048)] // the data ends on a sector boundary
	[InlineData(1500)]
	public void EnvelopeOpensToTheOriginalContainer(int dataSize)
	{
		var plain = new MemoryStream();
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

		Assert.Equal(new byte[] { 1, 2, 3 }, Read(enveloped.ToArray(), null, ContainerReadOptions.SDXPackageAccessOnly).EnvelopeData);
		Assert.Equal(plain.ToArray(), ReadAll(ContainerFactory.OpenEnvelope(envelopeKey, enveloped, false)));
	}

	[Fact]
	public void FilterChainRoundTripsAndRejectsAWrongHash()
	{
		var alg = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.GZip, EncryptionAlgorithmId.Aes128Cbc);
		var key = Secret.FromRandomBytes(16);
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
		Assert.Throws<ContainerCorruptedException>(() => ReadAll(open(new byte[32])));
	}
}
