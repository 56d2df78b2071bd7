/*
 * Keeps a seekable, growable in-memory stream in 64 KiB blocks, so the data is never held in one
 * large array. Read and Write map the position to a block index (position / BlockSize) and an
 * offset within that block. Each copy step stops at the block end. Blocks are only ever added,
 * never removed, and Length is tracked separately from the capacity. Fork gives a second stream
 * over the same block list with its own position.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obrabex.Common.Crypto.Streams
{
    /// <summary>A stream held in memory as a list of fixed-size blocks (no large contiguous buffer).</summary>
    public class MemoryBlockStream : Stream
    {
        private const int BlockSize = 64 * 1024;
        private readonly List<byte[]> _blocks;
        private long _length;
        private long _position;

        public MemoryBlockStream() : this(new List<byte[]>(), 0)
        {
        }

        private MemoryBlockStream(List<byte[]> blocks, long length)
        {
            _blocks = blocks;
            _length = length;
        }

        /// <summary>Copies up to maxSize bytes of the source; throws InvalidDataException if it is longer.</summary>
        public static MemoryBlockStream CopyToMemory(Stream source, long maxSize)
        {
            var result = new MemoryBlockStream();
            var buffer = new byte[BlockSize];
            int n;
            while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Checked before each write, so a longer source throws without copying the chunk
                // that crosses the limit; exactly maxSize bytes is accepted.
                if (result._length + n > maxSize)
                    throw new InvalidDataException("Stream is larger than " + maxSize + " bytes");
                result.Write(buffer, 0, n);
            }
            // Write left the position at the end, so rewinding lets the caller read from the
            // start.
            result._position = 0;
            return result;
        }

        /// <summary>A second stream over the same data, with its own position at 0.</summary>
        public MemoryBlockStream Fork() => new MemoryBlockStream(_blocks, _length);

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => true;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set
            {
                // Positions beyond Length are allowed: Read then returns 0, and Write extends the
                // stream up to the new end.
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                _position = value;
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (count > 0 && _position < _length)
            {
                int inBlock = (int)(_position % BlockSize);
                // E.g. position 65530, count 10, length 70000: the first step copies 6 bytes from
                // block 0, and the next step copies 4 bytes from block 1 at offset 0.
                int n = (int)Math.Min(Math.Min(count, BlockSize - inBlock), _length - _position);
                Buffer.BlockCopy(_blocks[(int)(_position / BlockSize)], inBlock, buffer, offset, n);
                _position += n;
                offset += n;
                count -= n;
                read += n;
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Blocks are allocated up front so that every block index the loop reaches exists.
            SetCapacity(_position + count);
            while (count > 0)
            {
                int inBlock = (int)(_position % BlockSize);
                int n = Math.Min(count, BlockSize - inBlock);
                Buffer.BlockCopy(buffer, offset, _blocks[(int)(_position / BlockSize)], inBlock, n);
                _position += n;
                offset += n;
                count -= n;
            }
            if (_position > _length)
                _length = _position;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // A result below zero throws through the Position setter and leaves the position
            // unchanged.
            Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            return _position;
        }

        public override void SetLength(long value)
        {
            SetCapacity(value);
            // clear what a shorter length cuts off, so a later growth reads zeros
            for (long p = value; p < _length; p++)
                _blocks[(int)(p / BlockSize)][p % BlockSize] = 0;
            _length = value;
        }

        private void SetCapacity(long size)
        {
            // New blocks are zero-filled arrays, and capacity only grows.
            while ((long)_blocks.Count * BlockSize < size)
                _blocks.Add(new byte[BlockSize]);
        }
    }
}
