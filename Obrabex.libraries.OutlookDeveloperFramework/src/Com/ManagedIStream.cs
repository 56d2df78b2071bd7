/*
 * Adapts a .NET Stream to the COM IStream interface: each call goes straight to the wrapped stream
 * and writes counts or positions back through the out pointers only when they are non-null.
 * Reverting, region locking and cloning throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace Obrabex.libraries.OutlookDeveloperFramework.Com
{
    /// <summary>An OLE IStream over a managed stream.</summary>
    public sealed class ManagedIStream : IStream
    {
        private readonly Stream _stream;

        public ManagedIStream(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        public Stream BaseStream => _stream;

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            var read = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            // Reports cb as written because Stream.Write either writes the whole buffer or throws.
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast relies on IStream's origin values 0, 1 and 2 matching SeekOrigin Begin,
            // Current and End.
            var position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize) => _stream.SetLength(libNewSize);

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            var buffer = new byte[81920];
            long total = 0;
            while (total < cb)
            {
                // Each pass reads at most the buffer size or the bytes still owed; a cb of 100000
                // reads 81920, then 18080.
                var read = _stream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total));
                if (read == 0) break;
                pstm.Write(buffer, read, IntPtr.Zero);
                total += read;
            }
            // Read and written totals are equal because every byte read is passed whole to the
            // target's Write.
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt64(pcbRead, total);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt64(pcbWritten, total);
        }

        public void Commit(int grfCommitFlags) => _stream.Flush();

        public void Revert() => throw new NotSupportedException();

        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the type and size are filled; the name, times and other fields stay at their
            // defaults.
            pstatstg = new STATSTG { type = 2, cbSize = _stream.Length };
        }

        public void Clone(out IStream ppstm) => throw new NotSupportedException();
    }
}
