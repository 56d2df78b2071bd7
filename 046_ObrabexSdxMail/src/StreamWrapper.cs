/*
 * Serves as a base class that forwards every read, write, seek and property to an inner stream.
 * Because BaseStream is protected, a subclass overrides only the members it changes and passes the
 * bytes on through BaseStream. The keepOpen flag decides who owns the inner stream.
 */
using System.IO;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Passes every call to the wrapped stream; disposing closes it unless keepOpen is set.
    /// </summary>
    public class StreamWrapper : Stream
    {
        private readonly bool _keepOpen;

        public StreamWrapper(Stream s, bool keepOpen)
        {
            BaseStream = s;
            _keepOpen = keepOpen;
        }

        protected Stream BaseStream { get; }

        public override bool CanRead => BaseStream.CanRead;
        public override bool CanSeek => BaseStream.CanSeek;
        public override bool CanWrite => BaseStream.CanWrite;
        public override long Length => BaseStream.Length;
        public override long Position { get => BaseStream.Position; set => BaseStream.Position = value; }
        public override void Flush() => BaseStream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => BaseStream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => BaseStream.Seek(offset, origin);
        public override void SetLength(long value) => BaseStream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => BaseStream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // Only explicit disposal closes the inner stream; when disposing is false it is left
            // untouched, and with keepOpen set it stays usable for the caller.
            if (disposing && !_keepOpen)
                BaseStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
