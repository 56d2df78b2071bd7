/*
 * Holds the in-memory tree of a container. Directory nodes own lists of child nodes, file nodes
 * own lists of named data streams, and each StreamInfo knows where its stored bytes lie and how to
 * produce them. A DirectoryNode builds each new node with an id from the container's NextId and
 * passes it to the container's Add; DeleteChild takes a node out of its parent's list and calls
 * Unregister. StreamInfo.Write pulls the source through ProgressStream, the container's write
 * filters and CountingStream, then records the hash and stored length. Open later hands that hash
 * to the read filters over a SubStream window of the container stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obrabex.Sdx.Container.Details;
using Obrabex.Sdx.Container.Streams;

namespace Obrabex.Sdx.Container
{
	abstract class Node : INode
	{
		protected readonly Container _container;
		internal DirectoryNode _parent;

		protected Node(Container container, DirectoryNode parent, string name, uint nodeId)
		{
			_container = container;
			_parent = parent;
			Name = name;
			NodeId = nodeId;
			// All three timestamps start at the same UtcNow reading, which the chained assignment
			// takes once.
			CreationTimeUtc = ModificationTimeUtc = LastAccessTimeUtc = DateTime.UtcNow;
		}

		public uint NodeId { get; private set; }
		public string Name { get; set; }
		public IDirectoryNode Parent { get { return _parent; } }
		public DateTime CreationTimeUtc { get; set; }
		public DateTime ModificationTimeUtc { get; set; }
		public DateTime LastAccessTimeUtc { get; set; }
		public FileAttributes Attributes { get; set; }
		public byte[] Extra { get; set; }

		public IFileNode ToFile() { return this as IFileNode; }
		public IDirectoryNode ToDirectory() { return this as IDirectoryNode; }
		public INode ToWritable() { return this; }
		/// <summary>
		/// Directories have no streams, so the base returns null; FileNode overrides this.
		/// </summary>
		public virtual IStreamInfo FindStream(string name = null) { return null; }
	}

	class FileNode : Node, IFileNode
	{
		internal readonly List<StreamInfo> _streams = new List<StreamInfo>();

		public FileNode(Container container, DirectoryNode parent, string name, uint nodeId)
			: base(container, parent, name, nodeId) { }

		public long? LengthUncompressed { get; set; }
		public IEnumerable<IStreamInfo> Streams { get { return _streams; } }

		public IStreamInfo AddStream(string name, object sourceHint, AlgorithmId algorithm)
		{
			// A byte-array hint gets Extra 1000, and any other hint, null included, gets 0.
			return AddStream(name, sourceHint, algorithm, sourceHint is byte[] ? 1000 : 0);
		}

		public IStreamInfo AddStream(string name, object sourceHint, AlgorithmId algorithm, int extra)
		{
			var s = new StreamInfo(_container, this) { Name = name, SourceHint = sourceHint, AlgorithmId = algorithm, Extra = extra };
			_streams.Add(s);
			return s;
		}

		public override IStreamInfo FindStream(string name = null)
		{
			// Names compare ordinally, ignoring case, and string.Equals treats two nulls as equal.
			// So FindStream() with no argument finds the unnamed stream, the one whose length
			// Write copies to LengthUncompressed. With duplicate names, the first one added wins.
			return _streams.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}
	}

	class DirectoryNode : Node, IDirectoryNode
	{
		internal readonly List<Node> _children = new List<Node>();

		public DirectoryNode(Container container, DirectoryNode parent, string name, uint nodeId, object sourceHint)
			: base(container, parent, name, nodeId)
		{
			SourceHint = sourceHint;
		}

		public object SourceHint { get; private set; }
		public IEnumerable<INode> Entries { get { return _children; } }

		public IEnumerable<INode> EntriesRecursive
		{
			get
			{
				// Depth-first pre-order: a directory is yielded before its contents, e.g. a, a/x,
				// b. The walk is lazy, so changing a _children list while the sequence is being
				// walked makes the List enumerator throw.
				foreach (var child in _children)
				{
					yield return child;
					var dir = child as DirectoryNode;
					if (dir != null)
						foreach (var n in dir.EntriesRecursive)
							yield return n;
				}
			}
		}

		public IFileNode CreateFile(string name, bool overwrite)
		{
			var existing = FindChild(name);
			// With overwrite, the old child (found case-insensitively by name) is deleted by id
			// first; without it, the found child is left in place.
			if (overwrite && existing != null)
				DeleteChild(existing.NodeId);
			return (IFileNode)_container.Add(new FileNode(_container, this, name, _container.NextId()));
		}

		public IDirectoryNode CreateSubdirectory(string name, object sourceHint)
		{
			return (IDirectoryNode)_container.Add(new DirectoryNode(_container, this, name, _container.NextId(), sourceHint));
		}

		public INode FindChild(string name)
		{
			// The first match wins, compared ordinally and ignoring case, so "Doc" finds "doc".
			return _children.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public bool DeleteChild(uint nodeId)
		{
			// Only direct children are searched, so the id of a node deeper in the tree returns
			// false.
			var child = _children.FirstOrDefault(c => c.NodeId == nodeId);
			if (child == null)
				return false;
			_children.Remove(child);
			// Unregister runs after removal from the list and only for the removed node; its own
			// children are not visited here.
			_container.Unregister(child);
			return true;
		}
	}

	class StreamInfo : IStreamInfo
	{
		readonly Container _container;
		readonly FileNode _file;

		public StreamInfo(Container container, FileNode file)
		{
			_container = container;
			_file = file;
		}

		public string Name { get; set; }
		public object SourceHint { get; set; }
		public AlgorithmId AlgorithmId { get; set; }
		public int Extra { get; set; }
		public byte[] Hash { get; set; }
		/// <summary>Where the stored data starts, counted from the end of the unencrypted header.</summary>
		internal long Offset;
		/// <summary>
		/// Byte count of the stored form, set by Write from CountingStream; Open reads exactly this
		/// many bytes.
		/// </summary>
		internal long StoredLength;

		public Stream Open(Stream containerStream, bool leaveOpen)
		{
			var alg = AlgorithmId;
			// Uses the AlgorithmId recorded on this stream, so reading follows the hash,
			// compression and encryption ids that Write chose; the key is requested for Verify.
			var key = _container.GetKey(alg.EncryptionId, k => k.GetDataKey(_container, KeyOperation.Verify, alg.EncryptionId, this));
			// The absolute start is BodyStart plus Offset: BodyStart 512 and Offset 1000 start the
			// window at 1512, and it yields StoredLength bytes.
			var input = new SubStream(containerStream, _container.BodyStart + Offset, StoredLength, leaveOpen);
			// The saved Hash goes to the read filters along with the key; the cancel trigger wraps
			// a fresh, unsignalled event.
			return new ConnectionOutputStream(null, Container.BufferSize, Container.ChunkSize, input, false,
				new SimpleCancelTrigger(new ManualResetEvent(false)), Container.ReadFilters(alg, key, Hash));
		}

		/// <summary>Stores the source content through compression, hashing and encryption.</summary>
		internal void Write(IStreamThreadPool pool, Stream output)
		{
			var def = _container.DefaultContentsAlgorithm;
			// Hash and encryption come from the container default, while compression keeps this
			// stream's own id. The merged id is saved, so Open later builds matching read filters.
			AlgorithmId = new AlgorithmId(def.HashId, AlgorithmId.CompressionId, def.EncryptionId);
			// The key is requested for Protect and is disposed in the finally below, whether Run
			// succeeds or throws.
			var key = _container.GetKey(def.EncryptionId, k => k.GetDataKey(_container, KeyOperation.Protect, def.EncryptionId, this));
			var info = _container.InfoProvider;
			// An InfoProvider, when set, opens the source; otherwise Container.OpenHint opens the
			// hint. A null source reads as an empty NullStream.
			Stream source = info != null ? info.Open(_file, this, SourceHint) : Container.OpenHint(SourceHint);
			var hashFilter = new CompressAndHashFilter(Container.BufferSize, AlgorithmId);
			// Counts the bytes that reach output after the filters; this count becomes
			// StoredLength.
			var counter = new CountingStream(output);
			using (var progress = new ProgressStream(source ?? new NullStream(), _container.ProgressUpdate, this))
			{
				try
				{
					Container.Run(pool, progress, counter, Container.WriteFilters(AlgorithmId, key, hashFilter));
				}
				finally
				{
					if (key != null)
						key.Dispose();
				}
				// These results are recorded only after Run returns; if Run throws, Hash,
				// StoredLength and the directory entry keep their old values.
				Hash = hashFilter.InputDataProperties.Hash;
				StoredLength = counter.Count;
				// Only the unnamed stream sets the file's uncompressed length, taken from the byte
				// count the hash filter saw on its input.
				if (Name == null)
					_file.LengthUncompressed = hashFilter.InputDataProperties.Counter;
				if (info != null)
					info.UpdateDirectoryEntry(_file, this, SourceHint);
				// EndStream is reported last and can still throw OperationCanceledException after
				// all the data has been stored.
				progress.Report(ContainerOperationState.EndStream);
			}
		}
	}

	/// <summary>A read-only window of a shared stream; each read seeks, so several windows can be open at once.</summary>
	class SubStream : Stream
	{
		readonly Stream _inner;
		readonly long _start, _length;
		readonly bool _leaveOpen;
		long _pos;

		public SubStream(Stream inner, long start, long length, bool leaveOpen)
		{
			_inner = inner;
			_start = start;
			_length = length;
			_leaveOpen = leaveOpen;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return _length; } }
		public override long Position { get { return _pos; } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Clamps the read to what is left of the window: length 100, position 90 and count
			// 4096 read 10. At or past the end it returns 0 without touching the inner stream. The
			// cast cannot overflow, because the minimum never exceeds count.
			count = (int)Math.Min(count, _length - _pos);
			if (count <= 0)
				return 0;
			int n;
			// The seek and the read happen under one lock on the shared stream, so another window
			// cannot move the position between them.
			lock (_inner)
			{
				_inner.Position = _start + _pos;
				n = _inner.Read(buffer, offset, count);
			}
			_pos += n;
			return n;
		}

		protected override void Dispose(bool disposing)
		{
			// The inner stream is closed only when leaveOpen was false.
			if (disposing && !_leaveOpen)
				_inner.Close();
			base.Dispose(disposing);
		}
	}

	/// <summary>Counts the bytes written through it.</summary>
	class CountingStream : Stream
	{
		readonly Stream _inner;
		public long Count;

		public CountingStream(Stream inner) { _inner = inner; }
		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return Count; } }
		public override long Position { get { return Count; } set { throw new NotSupportedException(); } }
		public override void Flush() { _inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }

		public override void Write(byte[] buffer, int offset, int count)
		{
			_inner.Write(buffer, offset, count);
			// Count grows by the full count passed in, and only after the inner write returns.
			Count += count;
		}
	}

	/// <summary>Reports the bytes read from a source to IProgressUpdate; a cancel request stops the write.</summary>
	class ProgressStream : Stream
	{
		readonly Stream _inner;
		readonly IProgressUpdate _progress;
		readonly IStreamInfo _stream;
		long _read;

		public ProgressStream(Stream inner, IProgressUpdate progress, IStreamInfo stream)
		{
			_inner = inner;
			_progress = progress;
			_stream = stream;
		}

		public void Report(ContainerOperationState state)
		{
			// Each report carries the running byte total, and a true from ShouldCancel becomes
			// OperationCanceledException. With no IProgressUpdate, nothing is reported.
			if (_progress != null && _progress.ShouldCancel(new ProgressInfo { StreamInfo = _stream, State = state, BytesRead = _read }))
				throw new OperationCanceledException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = _inner.Read(buffer, offset, count);
			_read += n;
			// Zero-byte reads, such as at end of stream, report nothing.
			if (n > 0)
				Report(ContainerOperationState.Reading);
			return n;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { return _read; } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

		protected override void Dispose(bool disposing)
		{
			// Disposing this stream also disposes the source it wraps, so Write's using block
			// releases the source.
			if (disposing)
				_inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
