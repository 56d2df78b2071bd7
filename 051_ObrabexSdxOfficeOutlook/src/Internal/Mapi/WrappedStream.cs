/*
 * Adapts a COM IStream into a read-only, forward-only System.IO.Stream. Reads go through
 * IStream.Read with an unmanaged int that receives the byte count, and Length comes from
 * IStream.Stat. Seeking, Position and writing all throw NotSupportedException, matching CanSeek
 * and CanWrite being false.
 */
using System;
using System.Runtime.InteropServices;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace Obrabex.Sdx.Office.Outlook.Internal.Mapi
{
    internal sealed class WrappedStream : System.IO.Stream
    {
        private readonly IStream _innerStream;


        public WrappedStream(IStream innerStream)
        {
            _innerStream = innerStream;
        }


        #region CoreOverrides

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override long Length
        {
            get
            {
                STATSTG status;
                // Stat fills a STATSTG whose cbSize is the stream's total size, independent of how
                // much has been read.
                _innerStream.Stat(out status, 0);
                return status.cbSize;
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Nothing is buffered or written, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
            return;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // IStream.Read reports the byte count through a pointer, so it gets a 4-byte block of
            // COM task memory, which is freed once the count is read.
            IntPtr n = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(int)));
            // IStream.Read always fills from the array's start, so a nonzero offset needs a
            // scratch array of count bytes. For example, offset 10, count 4 and 3 bytes read
            // copies 3 bytes into buffer[10..12].
            byte[] target = offset == 0 ? buffer : new byte[count];
            _innerStream.Read(target, count, n);
            int retVal = Marshal.ReadInt32(n);
            Marshal.FreeCoTaskMem(n);
            if (target != buffer)
            {
                Array.Copy(target, 0, buffer, offset, retVal);
            }
            // A result of 0 means the inner stream had nothing left, which Stream callers treat as
            // end of stream.
            return retVal;
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
