using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	/// Stream for communication between different streams
	/// Reading operations might block
	/// </summary>
	public class ConnectionStream : Stream
	{
		byte[] _activeReadChunk;
		int _readPtr;
		int _readChunkLength;
		bool _readLastChunk;
		bool _readEOF;
		long _position;

		byte[] _activeWriteChunk;
		int _writePtr;
		Queue<byte[]> _usedChunks;
		/// <summary>
		/// Also read by CanWrite outside any lock.
		/// </summary>
		volatile bool _writeEOF;
		/// <summary>
		/// Fill length of the final chunk. Every earlier chunk is passed on only when full.
		/// </summary>
		int _lastUsedChunkLength;
		Queue<byte[]> _freeChunks;

		protected ICancelTrigger _cancel;
		private bool _disposed;

		byte[] _smallBuf = new byte[1];

		object _usedLock = new object();
		ManualResetEvent _usedAvailableEvent = new ManualResetEvent(false);

		object _freeLock = new object();
		/// <summary>
		/// Starts set because every chunk begins free, while the used event starts reset.
		/// </summary>
		ManualResetEvent _freeAvailableEvent = new ManualResetEvent(true);

		public const int DefaultChuckSize = 1024;

		/// <summary>
		/// A bounded pipe for one writer and one reader. Example: bufferSize 4096 with chunkSize
		/// 1024 gives 4 chunks. bufferSize 100 gives 1, raised to 2 so writer and reader can each
		/// hold one.
		/// </summary>
		public ConnectionStream(ICancelTrigger cancel, int bufferSize, int chunkSize)
		{
			if (cancel == null)
				throw new ArgumentNullException("cancel");

			int chunks = (bufferSize + chunkSize - 1) / chunkSize;
			if (chunks < 2)
				chunks = 2;
			_usedChunks = new Queue<byte[]>(chunks);
			_freeChunks = new Queue<byte[]>(chunks);

			for (int i = 0; i < chunks; i++)
				_freeChunks.Enqueue(new byte[chunkSize]);

			_cancel = cancel;
		}

		~ConnectionStream()
		{
			Dispose(false);
		}

		private void throwIfDisposed()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().ToString());
		}

		#region Stream class overrides

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return !_writeEOF; }
		}

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				// Events are closed only on explicit Dispose, never from the finaliser.
				_freeAvailableEvent.Close();
				_freeAvailableEvent = null;
				_usedAvailableEvent.Close();
				_usedAvailableEvent = null;
			}

			_disposed = true;

			base.Dispose(disposing);
		}

		public override void Flush()
		{
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { return _position; }
			set { throw new NotSupportedException(); }
		}

		// Only reading sequentially is supported
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (count == 0)
				return;
			// count 0 returns before this check, so an empty write passes even with offset equal
			// to buffer.Length.
			if ((offset < 0) || (offset >= buffer.Length))
				throw new ArgumentOutOfRangeException("offset");
			if ((count < 0) || (offset + count > buffer.Length))
				throw new ArgumentOutOfRangeException("count");

			throwIfDisposed();
			if (_writeEOF)
				throw new InvalidOperationException("End of stream was set already");

			// A write larger than a chunk spans several chunks and blocks whenever the reader
			// holds every chunk.
			while(count > 0)
			{
				ensureActiveWriteChunk();

				int chunkBytesLeft = Math.Min(count, _activeWriteChunk.Length - _writePtr);
				if (chunkBytesLeft > 0)
				{
					// copy data
					Buffer.BlockCopy(buffer, offset, _activeWriteChunk, _writePtr, chunkBytesLeft);

					// update pointers
					count -= chunkBytesLeft;
					offset += chunkBytesLeft;
					_writePtr += chunkBytesLeft;
				}

				// is current chunk full?
				if (_writePtr == _activeWriteChunk.Length)
				{
					// move current (full) chunk to used list
					flushActiveChunk();
				}
			}
		}

		private void flushActiveChunk()
		{
			lock (_usedLock)
			{
				_usedChunks.Enqueue(_activeWriteChunk);
				_usedAvailableEvent.Set();
			}

			_activeWriteChunk = null;
			_writePtr = 0;
		}

		private void ensureActiveWriteChunk()
		{
			if (_activeWriteChunk == null)
			{
				// first wait for a free chunk to become available
				if (Util.WaitAny(_freeAvailableEvent, _cancel.Event) == 1)
					throw new OperationCanceledException();

				lock (_freeLock)
				{
					_activeWriteChunk = _freeChunks.Dequeue();
					_writePtr = 0;
					// Resetting under the same lock as the dequeue keeps a concurrent Set from the
					// reader from being lost.
					if (_freeChunks.Count == 0)
						_freeAvailableEvent.Reset();
				}
			}
		}

		public override int ReadByte()
		{
			return Read(_smallBuf, 0, 1) == 0 ? -1 : _smallBuf[0];
		}

		public override void WriteByte(byte b)
		{
			_smallBuf[0] = b;
			Write(_smallBuf, 0, 1);
		}

		/// <summary>
		/// Read at most <c>count</c> bytes from the stream
		/// Blocks until data is available or the stream end is reached.
		/// The returned data length can be lower than <c>count</c>;
		/// 0 is returned only at the stream end.
		/// </summary>
		/// <param name="buffer">Data buffer to read data to</param>
		/// <param name="offset">Offset to start writing data</param>
		/// <param name="count">Number of bytes to read. Actual read might be lower.</param>
		/// <returns>Number of bytes actually read</returns>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (count == 0)
				return 0;
			if ((offset < 0) || (offset >= buffer.Length))
				throw new ArgumentOutOfRangeException("offset");
			if ((count < 0) || (offset + count > buffer.Length))
				throw new ArgumentOutOfRangeException("count");

			throwIfDisposed();

			int totalRead = 0;

			if (count > 0)
			{
				if (_activeReadChunk == null)
				{
					if (_readEOF)
						return totalRead; // end of stream reached

					// if we don't have a read chunk, get a filled one from used queue and make it the active one
					if (Util.WaitAny(_usedAvailableEvent, _cancel.Event) == 1)
						throw new OperationCanceledException();

					// SetEndOfStream sets the flag and queues the last chunk in one locked step.
					// So a chunk that empties the queue after EOF is the last one.
					lock (_usedLock)
					{
						_activeReadChunk = _usedChunks.Dequeue();
						_readChunkLength = _activeReadChunk.Length;
						_readLastChunk = false;
						if (_usedChunks.Count == 0)
						{
							_usedAvailableEvent.Reset();
							if (_writeEOF)
							{
								// if write ended and this is the last chunk
								// set read length to whatever remained in the last used chunk
								_readChunkLength = _lastUsedChunkLength;
								_readLastChunk = true;
							}
						}
						_readPtr = 0;
					}
				}

				// One call returns data from at most one chunk, so it may return less than count
				// before the end.
				int readChunkBytesLeft = Math.Min(_readChunkLength - _readPtr, count);
				if (readChunkBytesLeft > 0)
				{
					Buffer.BlockCopy(_activeReadChunk, _readPtr, buffer, offset, readChunkBytesLeft);
					_readPtr += readChunkBytesLeft;
					totalRead += readChunkBytesLeft;
					count -= readChunkBytesLeft;
					offset += readChunkBytesLeft;
					_position += readChunkBytesLeft;
				}

				// A last chunk of length 0 (end set right after a full chunk) is freed at once,
				// and this call returns 0.
				if (_readPtr == _readChunkLength)
				{
					// all of active chunk has been read from
					// move it to empty list
					lock (_freeLock)
					{
						_freeChunks.Enqueue(_activeReadChunk);
						_freeAvailableEvent.Set();
					}
					_activeReadChunk = null;

					if (_readLastChunk)
						_readEOF = true;
				}
			}

			return totalRead;
		}

		#endregion

		/// <summary>
		/// Signal end of stream written
		/// Further writes to the stream are disallowed
		/// Any data still held in the active write chunk is passed on to the reader,
		/// which will then see the stream end after reading it
		/// </summary>
		public void SetEndOfStream()
		{
			throwIfDisposed();
			if (_writeEOF)
				throw new InvalidOperationException("End of stream was set already");

			// Always takes a chunk, even an empty one, so the reader gets a final chunk carrying
			// the end. This can block like Write.
			ensureActiveWriteChunk();
			lock (_usedLock)
			{
				_writeEOF = true;
				// Taken before flushActiveChunk resets _writePtr to 0.
				_lastUsedChunkLength = _writePtr;
				flushActiveChunk();
			}
		}
	}
}
