/*
 * Creates containers and reads and writes their stored form. That form is a chunk header and a
 * length-prefixed unencrypted header, then the data of every file stream, then the directory, then
 * a 16-byte trailer holding the directory offset and a magic value. Nodes live in an id map kept
 * in step with the tree. Reading rebuilds both from the directory, which is hashed and protected
 * with HeaderProtectionAlgorithm and a key from KeyRetrieval. OpenEnvelope turns a
 * sector-encrypted enveloped container back into a plain one in memory, which Read then accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container.Details;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container
{
	public static class ContainerFactory
	{
		public static IContainer Create()
		{
			return new Container();
		}

		/// <summary>Undoes EnvelopeEncryptFilter: returns the plain container, readable and seekable.</summary>
		public static Stream OpenEnvelope(Secret key, Stream enveloped, bool leaveOpen)
		{
			// Both headers are read first; Read refuses an enveloped container, so this method is
			// the only way to open one.
			DataChunkHeader header = DataChunkHeader.Read(enveloped);
			ContainerUnencryptedHeader unencrHeader = ContainerUnencryptedHeader.Read(enveloped);
			EnvelopeReserved envelope = unencrHeader.Envelope;
			if (header.Magic != DataChunkHeader.ContainerMagic || header.Type != ChunkType.EnvelopedUnencryptedHeader || envelope == null)
				throw new UnsupportedContainerFormatException("The container is not enveloped");

			var plain = new MemoryStream();
			// The copy gets the original chunk type and no envelope block, so Read sees an
			// ordinary container.
			header.Type = envelope.OriginalChunkType;
			unencrHeader.Envelope = null;
			header.Write(plain);
			unencrHeader.Write(plain);

			byte[] keyHash;
			// The IV base is SHA-256 over the key bytes, and only its first block-size bytes are
			// used.
			using (Secret plainKey = key.Copy().Unprotect())
			using (var hash = AlgorithmId.CreateHash(HashAlgorithmId.Sha256))
				keyHash = hash.ComputeHash(plainKey.ToArray());

			int sectorSize = 1 << envelope.SectorSizePower2;
			byte[] buf = new byte[sectorSize];
			using (SymmetricAlgorithm crypto = AlgorithmId.CreateCryptor(envelope.EncryptionId))
			{
				int blockSize = crypto.BlockSize / 8;
				// No padding: each sector is stored rounded up to whole blocks and decrypted
				// block-aligned, and the extra bytes are dropped when the sector is written out.
				crypto.Padding = PaddingMode.None;
				for (long sectorNr = 0; sectorNr < envelope.SectorCount; sectorNr++)
				{
					byte[] iv = new byte[blockSize];
					Buffer.BlockCopy(keyHash, 0, iv, 0, Math.Min(iv.Length, keyHash.Length));
					int ivPtr = 0;
					// Each sector's IV is the hash prefix XOR-ed with the sector number's bytes,
					// lowest first. Sector 0x0102 flips iv[0] by 0x02 and iv[1] by 0x01, and
					// sector 0 uses the prefix unchanged.
					for (long blNr = sectorNr; blNr != 0; blNr = blNr >> 8)
						iv[ivPtr++] ^= (byte)(blNr & 0xFF);

					int size = sectorSize;
					if (sectorNr == envelope.SectorCount - 1 && envelope.LastSectorSize != 0)
						size = envelope.LastSectorSize;
					// The stored length rounds up to the block size: a last sector of 100 bytes
					// with 16-byte blocks reads 112 bytes and writes 100.
					int storedSize = (size + blockSize - 1) / blockSize * blockSize;
					Streams.Util.ReadBuffer(enveloped, buf, 0, storedSize, null, false);
					using (ICryptoTransform transform = CryptoUtil.CreateCryptor(crypto, false, key, iv))
						transform.TransformBlock(buf, 0, storedSize, buf, 0);
					plain.Write(buf, 0, size);
				}
			}
			Secret.Zeroize(buf);
			if (!leaveOpen)
				enveloped.Close();
			plain.Position = 0;
			return plain;
		}
	}

	/// <summary>
	/// The container: unencrypted header, the stored streams, the encrypted directory (node table),
	/// and a trailer giving the directory's place.
	/// </summary>
	class Container : IContainer
	{
		/// <summary>
		/// Buffer and chunk sizes given to every StreamProcessor that Run builds.
		/// </summary>
		internal const int BufferSize = 256 * 1024;
		internal const int ChunkSize = 64 * 1024;
		const ulong DirectoryMagic = 0x3130524944584453; // "SDXDIR01"

		/// <summary>
		/// Every node of the tree by id, kept in step with the parents' child lists by Add.
		/// </summary>
		readonly Dictionary<uint, Node> _nodes = new Dictionary<uint, Node>();
		readonly List<KeyValuePair<Guid, byte[]>> _extensions = new List<KeyValuePair<Guid, byte[]>>();
		uint _nextId = 1;
		DirectoryNode _root;

		public Container()
		{
			// The root takes id 1, and Add moves _nextId on to 2.
			_root = (DirectoryNode)Add(new DirectoryNode(this, null, null, NextId(), null));
			SDXParameters = new SDXParameters();
			CustomData = Guid.NewGuid().ToByteArray();
			DefaultContentsAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.GZip, EncryptionAlgorithmId.Aes256Cbc);
			HeaderProtectionAlgorithm = new AlgorithmId(HashAlgorithmId.Sha256, CompressionAlgorithmId.None, EncryptionAlgorithmId.Aes256Cbc);
		}

		public IDirectoryNode Root { get { return _root; } }
		public string MediaLabel { get; set; }
		public SDXParameters SDXParameters { get; set; }
		public byte[] CustomData { get; set; }
		public byte[] PacketData { get; set; }
		public byte[] EnvelopeData { get; private set; }
		public IKeyRetrieval KeyRetrieval { get; set; }
		public IInfoProvider InfoProvider { get; set; }
		public IProgressUpdate ProgressUpdate { get; set; }
		public IExtensionHandler ExtensionHandler { get; set; }
		public AlgorithmId DefaultContentsAlgorithm { get; set; }
		public AlgorithmId HeaderProtectionAlgorithm { get; set; }
		/// <summary>Position of the end of the unencrypted header in the stream last read.</summary>
		internal long BodyStart;

		public INode Find(uint nodeId)
		{
			Node node;
			return _nodes.TryGetValue(nodeId, out node) ? node : null;
		}

		public void AddExtension(Guid extensionId, byte[] data)
		{
			_extensions.Add(new KeyValuePair<Guid, byte[]>(extensionId, data));
		}

		internal uint NextId() { return _nextId++; }

		internal Node Add(Node node)
		{
			_nodes[node.NodeId] = node;
			if (node._parent != null)
				node._parent._children.Add(node);
			// Ids read from a container push _nextId past them: adding node 7 makes the next new
			// id at least 8, so ids from NextId are above every id added so far.
			_nextId = Math.Max(_nextId, node.NodeId + 1);
			return node;
		}

		internal void Unregister(Node node)
		{
			// Removes the node and its whole subtree from the id map only; child lists are not
			// touched here.
			_nodes.Remove(node.NodeId);
			var dir = node as DirectoryNode;
			if (dir != null)
				foreach (var child in dir._children)
					Unregister(child);
		}

		internal Secret GetKey(EncryptionAlgorithmId encryption, Func<IKeyRetrieval, Secret> get)
		{
			// An unencrypted id returns null without consulting KeyRetrieval, which is required
			// only when a key is actually needed.
			if (encryption == EncryptionAlgorithmId.None)
				return null;
			if (KeyRetrieval == null)
				throw new InvalidOperationException("The container needs a KeyRetrieval for encryption");
			return get(KeyRetrieval);
		}

		#region Reading

		public void Read(Stream stream)
		{
			Read(stream, ContainerReadOptions.None);
		}

		public void Read(Stream stream, ContainerReadOptions options)
		{
			DataChunkHeader header = DataChunkHeader.Read(stream);
			if (header.Magic != DataChunkHeader.ContainerMagic)
				throw new UnsupportedContainerFormatException("Not a container");
			ContainerUnencryptedHeader h = ContainerUnencryptedHeader.Read(stream);
			MediaLabel = h.MediaLabel;
			SDXParameters = h.SDXParameters;
			CustomData = h.CustomData;
			PacketData = h.PacketData;
			HeaderProtectionAlgorithm = h.HeaderProtectionAlgorithm;
			EnvelopeData = h.Envelope == null ? null : h.Envelope.EnvelopeData;
			// Extensions from an earlier Read are replaced, and each one is stored before the
			// handler sees it, in file order.
			_extensions.Clear();
			foreach (var e in h.Extensions)
			{
				_extensions.Add(e);
				if (ExtensionHandler != null)
					ExtensionHandler.ReadExtension(this, e.Key, e.Value);
			}
			// Header-only options stop here, before any key is requested or the directory is read.
			if (options != ContainerReadOptions.None)
				return;
			if (header.Type == ChunkType.EnvelopedUnencryptedHeader)
				throw new UnsupportedContainerFormatException("The container is enveloped; open it with ContainerFactory.OpenEnvelope");

			// Stream offsets and the directory offset are relative to this position, matching the
			// CountingStream that Write starts after the header.
			BodyStart = stream.Position;
			var r = Format.Reader(stream);
			// The trailer is the last 16 bytes: an int64 directory offset, then the 8-byte magic.
			stream.Seek(-16, SeekOrigin.End);
			long dirOffset = r.ReadInt64();
			// The offset must land inside the body and before the trailer; otherwise the container
			// is treated as having no directory.
			if (r.ReadUInt64() != DirectoryMagic || dirOffset < 0 || BodyStart + dirOffset > stream.Length - 16)
				throw new ContainerCorruptedException("The container directory is missing");
			stream.Position = BodyStart + dirOffset;
			byte[] hash = Format.ReadBytes(r);
			byte[] blob = Format.ReadBytes(r);
			if (blob == null)
				throw new ContainerCorruptedException();

			var alg = HeaderProtectionAlgorithm;
			var dir = new MemoryStream();
			Secret key = GetKey(alg.EncryptionId, k => k.GetHeaderKey(this, KeyOperation.Verify, alg.EncryptionId, new TransactionHeader()));
			try
			{
				Run(null, new MemoryStream(blob), dir, ReadFilters(alg, key, hash));
			}
			catch (CryptographicException e)
			{
				// A decryption failure is reported as corruption, since a wrong key and damaged
				// bytes look the same here.
				throw new ContainerCorruptedException("Wrong key or corrupted directory: " + e.Message);
			}
			finally
			{
				if (key != null)
					key.Dispose();
			}
			dir.Position = 0;
			readDirectory(Format.Reader(dir));
		}

		void readDirectory(BinaryReader r)
		{
			_nodes.Clear();
			_nextId = 1;
			// The map and id counter restart, then Add refills both as the tree is read depth
			// first from the root.
			_root = (DirectoryNode)readNode(r, null);
		}

		Node readNode(BinaryReader r, DirectoryNode parent)
		{
			bool isDir = r.ReadBoolean();
			uint id = r.ReadUInt32();
			string name = Format.ReadString(r);
			// The field order here must mirror writeNode exactly. Each node is added before its
			// children are read, so they join its child list in stored order.
			Node node = isDir ? (Node)new DirectoryNode(this, parent, name, id, null) : new FileNode(this, parent, name, id);
			node.CreationTimeUtc = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
			node.ModificationTimeUtc = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
			node.LastAccessTimeUtc = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
			node.Attributes = (FileAttributes)r.ReadInt32();
			node.Extra = Format.ReadBytes(r);
			Add(node);
			var file = node as FileNode;
			if (file != null)
			{
				bool hasLength = r.ReadBoolean();
				long length = r.ReadInt64();
				file.LengthUncompressed = hasLength ? length : default(long?);
				for (int n = r.ReadInt32(); n > 0; n--)
				{
					// C# evaluates arguments left to right, so name, algorithm and the int Extra
					// are read in the order writeNode wrote them.
					var s = (StreamInfo)file.AddStream(Format.ReadString(r), null, AlgorithmId.Read(r), r.ReadInt32());
					s.Hash = Format.ReadBytes(r);
					s.Offset = r.ReadInt64();
					s.StoredLength = r.ReadInt64();
				}
			}
			else
				for (int n = r.ReadInt32(); n > 0; n--)
					readNode(r, (DirectoryNode)node);
			return node;
		}

		#endregion

		#region Writing

		public void Write(IStreamThreadPool pool, Stream output, ContainerWriteOptions options)
		{
			var header = new DataChunkHeader
			{
				Type = _extensions.Count > 0 ? ChunkType.UnencryptedHeaderWithExtensions : ChunkType.UnencryptedHeader,
				Algorithm = AlgorithmId.PlainText
			};
			header.Write(output);
			var h = new ContainerUnencryptedHeader
			{
				MediaLabel = MediaLabel,
				SDXParameters = SDXParameters ?? new SDXParameters(),
				CustomData = CustomData,
				PacketData = PacketData,
				HeaderProtectionAlgorithm = HeaderProtectionAlgorithm,
				Extensions = _extensions
			};
			h.Write(output);

			// Counts body bytes, so each stream's Offset and the directory offset are relative to
			// the end of the unencrypted header.
			var body = new CountingStream(output);
			foreach (var node in _root.EntriesRecursive.Cast<Node>())
			{
				var file = node as FileNode;
				if (file == null)
				{
					if (InfoProvider != null)
						InfoProvider.UpdateDirectoryEntry(node, null, ((DirectoryNode)node).SourceHint);
					continue;
				}
				// WriteForServer skips all file data, so stream offsets keep whatever values they
				// had.
				if (options == ContainerWriteOptions.WriteForServer)
					continue;
				foreach (var s in file._streams)
				{
					s.Offset = body.Count;
					s.Write(pool, body);
				}
			}

			// the directory: hash of the plain node table, then the protected node table
			long dirOffset = body.Count;
			var alg = HeaderProtectionAlgorithm;
			// The hash filter is first in the chain, so its hash covers the plain node table,
			// which Read checks after decrypting.
			var hashFilter = new CompressAndHashFilter(BufferSize, alg);
			var blob = new MemoryStream();
			using (Secret key = GetKey(alg.EncryptionId, k => k.GetHeaderKey(this, KeyOperation.Protect, alg.EncryptionId, new TransactionHeader())))
				Run(pool, new MemoryStream(serializeDirectory()), blob, WriteFilters(alg, key, hashFilter));
			// Writes the hash, then the protected blob, then the 16-byte trailer that Read seeks
			// to from the end.
			var w = Format.Writer(body);
			Format.WriteBytes(w, hashFilter.InputDataProperties.Hash);
			Format.WriteBytes(w, blob.ToArray());
			w.Write(dirOffset);
			w.Write(DirectoryMagic);
			w.Flush();
		}

		/// <summary>Hash over the persisted node table, equal after Write and after Read.</summary>
		public byte[] CalculateDirectoryHash(HashAlgorithmId algorithm)
		{
			using (HashAlgorithm hash = AlgorithmId.CreateHash(algorithm))
				return hash == null ? null : hash.ComputeHash(serializeDirectory());
		}

		byte[] serializeDirectory()
		{
			var ms = new MemoryStream();
			var w = Format.Writer(ms);
			writeNode(w, _root);
			w.Flush();
			return ms.ToArray();
		}

		static void writeNode(BinaryWriter w, Node node)
		{
			var dir = node as DirectoryNode;
			w.Write(dir != null);
			w.Write(node.NodeId);
			Format.WriteString(w, node.Name);
			w.Write(node.CreationTimeUtc.Ticks);
			w.Write(node.ModificationTimeUtc.Ticks);
			w.Write(node.LastAccessTimeUtc.Ticks);
			w.Write((int)node.Attributes);
			Format.WriteBytes(w, node.Extra);
			if (dir == null)
			{
				var file = (FileNode)node;
				w.Write(file.LengthUncompressed.HasValue);
				w.Write(file.LengthUncompressed.GetValueOrDefault());
				w.Write(file._streams.Count);
				foreach (var s in file._streams)
				{
					Format.WriteString(w, s.Name);
					s.AlgorithmId.Write(w);
					// Stream Extra is a plain int, not length-prefixed, matching the ReadInt32 in
					// readNode.
					w.Write(s.Extra);
					Format.WriteBytes(w, s.Hash);
					w.Write(s.Offset);
					w.Write(s.StoredLength);
				}
			}
			else
			{
				w.Write(dir._children.Count);
				foreach (var child in dir._children)
					writeNode(w, child);
			}
		}

		#endregion

		#region Filter chains

		internal static IStreamFilter[] WriteFilters(AlgorithmId alg, Secret key, CompressAndHashFilter hashFilter)
		{
			// Write order is hash, optional LZMA compression, then encryption; ReadFilters runs
			// the reverse, so the hash check sees the plain bytes.
			var filters = new List<IStreamFilter> { hashFilter };
			// Only LZMA gets its own filter; other compression ids reach just the hash filter
			// through alg.
			if (alg.CompressionId == CompressionAlgorithmId.LZMA)
				filters.Add(new SevenZipCompressFilter());
			if (alg.EncryptionId != EncryptionAlgorithmId.None)
				filters.Add(new EncryptorFilter(BufferSize, alg.EncryptionId, key));
			return filters.ToArray();
		}

		internal static IStreamFilter[] ReadFilters(AlgorithmId alg, Secret key, byte[] hash)
		{
			var filters = new List<IStreamFilter>();
			if (alg.EncryptionId != EncryptionAlgorithmId.None)
				filters.Add(new DecryptorFilter(BufferSize, alg.EncryptionId, key));
			if (alg.CompressionId == CompressionAlgorithmId.LZMA)
				filters.Add(new SevenZipDecompressFilter());
			filters.Add(new DecompressAndHashFilter(BufferSize, alg, hash));
			return filters.ToArray();
		}

		internal static void Run(IStreamThreadPool pool, Stream input, Stream output, IStreamFilter[] filters)
		{
			var processor = new StreamProcessor { BufferSize = BufferSize, ChunkSize = ChunkSize };
			foreach (var f in filters)
				processor.Add(f);
			processor.Process(pool, input, output);
		}

		/// <summary>Source of a stream when no InfoProvider is set: the bytes or the file the hint names.</summary>
		internal static Stream OpenHint(object sourceHint)
		{
			var bytes = sourceHint as byte[];
			if (bytes != null)
				return new MemoryStream(bytes, false);
			var path = sourceHint as string;
			// Anything that is neither bytes nor a non-empty path yields null.
			return string.IsNullOrEmpty(path) ? null : File.OpenRead(path);
		}

		#endregion
	}
}
