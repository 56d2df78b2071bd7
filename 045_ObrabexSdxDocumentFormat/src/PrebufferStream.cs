using System;
using System.IO;

namespace Obrabex.Sdx.DocumentFormat
{
    /// <summary>
    /// Provides a means to read from the header buffer before enabling seeking.
    /// </summary>
    public class PrebufferStream : Stream
    {
        /// <summary>
        /// Serves the first bufferSize bytes from memory. A header can be inspected on a
        /// non-seekable stream and the whole stream still read from its start.
        /// </summary>
        readonly Stream _baseStream;
        readonly bool _ownsStream;
        byte[] _buffer;
        bool _bufferRead;
        /// <summary>
        /// The index of the next unread header byte. It becomes null once the header is used up or
        /// after any seek, and from then on reads go straight to the base stream.
        /// </summary>
        int? _bufferPos;

        /// <summary>
        /// Creates an instance of the <see cref="PrebufferStream"/> class.
        /// </summary>
        /// <param name="stream">The stream to wrap.</param>
        /// <param name="ownsStream">Whether to dispose of the underlying stream when this one is disposed.</param>
        /// <param name="bufferSize">Requested size of buffer.</param>
        public PrebufferStream(Stream stream, bool ownsStream, int bufferSize)
        {
            _baseStream = stream;
            _ownsStream = ownsStream;
            _buffer = new byte[bufferSize];
            _bufferRead = false;
            _bufferPos = 0;
        }

        /// <summary>
        /// Handles disposal of the current instance. 
        /// </summary>
        /// <param name="disposing">Whether the call is disposing, or finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            // The base stream is disposed only when ownsStream was passed as true.
            base.Dispose(disposing);

            if (_ownsStream)
            {
                _baseStream.Dispose();
            }
        }

        /// <summary>
        /// Read from the buffer, with the maximum number of bytes configured at construction.
        /// </summary>
        public byte[] ReadHeader()
        {
            if (!_bufferRead)
            {
                int len, offset = 0;
                // Loops because one Read may return a partial block. It stops when the buffer is
                // full or the base stream ends.
                while ((len = _baseStream.Read(_buffer,
                                               offset,
                                               _buffer.Length - offset)) != 0)
                {
                    offset += len;
                    if (offset >= _buffer.Length)
                        break;
                }
                // Shrinks the buffer to the bytes actually read. A stream shorter than bufferSize
                // gives a shorter header, and an empty stream gives an empty array.
                Array.Resize(ref _buffer, offset);
                _bufferPos = 0;
                _bufferRead = true;
            }
            // Later calls return this same array without reading. It is the live buffer, so
            // changing it changes what Read returns.
            return _buffer;
        }


        /// <summary>
        /// Read from the stream.
        /// </summary>
        /// <param name="buffer">Where to stow data.</param>
        /// <param name="offset">Offset within the buffer.</param>
        /// <param name="count">Maximum number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        /// <remarks>
        /// Read from the prebuffer if valid, otherwise read from the allocated buffer, otherwise
        /// from the base stream.
        /// </remarks>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bufferRead = 0;

            if (!_bufferRead)
            {
                ReadHeader();
            }

            if (_bufferPos.HasValue && _bufferPos < _buffer.Length)
            {
                bufferRead = Math.Min(_buffer.Length - _bufferPos.Value, count);
                Buffer.BlockCopy(_buffer, _bufferPos.Value, buffer, offset, bufferRead);
                _bufferPos += bufferRead;
                if (_bufferPos.Value >= _buffer.Length)
                {
                    _bufferPos = null;
                }

                // count is the caller's full request, so this exits early only for a zero or
                // negative count.
                if (count <= 0)
                {
                    return bufferRead;
                }
            }

            // Tops up from the base stream with whatever the header could not supply. The sum is
            // the bytes copied from the header plus those from the base stream.
            return _baseStream.Read(
                buffer,
                offset + bufferRead,
                count - bufferRead) + bufferRead;
        }

        /// <summary>
        /// Write to the stream you want.
        /// </summary>
        /// <param name="buffer">Buffer to write.</param>
        /// <param name="offset">Where to start the write.</param>
        /// <param name="count">How much data to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Position within the stream.
        /// </summary>
        public override long Position
        {
            // The base stream is already past the whole header, so the unread buffered bytes are
            // subtracted. Example: with a 4096-byte header and 1000 bytes read, the base is at
            // 4096, so this reports 4096 - 3096 = 1000.
            get => _bufferRead && _bufferPos.HasValue ? _baseStream.Position - (_buffer.Length - _bufferPos.Value) : _baseStream.Position;
            set
            {
                // Setting Position drops the unread header bytes, even when set back to 0. Later
                // data comes only from the base stream, so it must be seekable.
                _bufferPos = null;
                _baseStream.Position = value;
            }
        }

        /// <summary>
        /// Seek within the stream.
        /// </summary>
        /// <param name="offset">Seek offset.</param>
        /// <param name="origin">Seek origin.</param>
        /// <returns>New position within the stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current && _bufferRead && _bufferPos.HasValue)
            {
                offset -= _buffer.Length - _bufferPos.Value;
            }
            _bufferPos = null;
            return _baseStream.Seek(offset, origin);
        }

        /// <summary>
        /// Determines whether the current stream supports reading.
        /// </summary>
        public override bool CanRead => true;

        /// <summary>
        /// Determines whether the current stream supports seeking.
        /// </summary>
        public override bool CanSeek => _baseStream.CanSeek;

        /// <summary>
        /// Determines whether the current stream supports writing.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Gets the length of the stream in bytes.
        /// </summary>
        public override long Length => _baseStream.Length;

        /// <summary>
        /// Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
        /// </summary>
        public override void Flush()
        {
            _baseStream.Flush();
        }

        /// <summary>
        /// Sets the length of this stream to the given value.
        /// </summary>
        /// <param name="value">Value to set the length to.</param>
        public override void SetLength(long value)
        {
            _baseStream.SetLength(value);
        }
    }
}
