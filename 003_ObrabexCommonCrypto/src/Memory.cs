/*
 * Raw pointer helpers for copying, comparing, swapping and wiping unmanaged or pinned memory. The
 * byte-array and IntPtr overloads pin or convert their input and delegate to the void* versions.
 * memzero rereads what it wiped and ends the process through Environment.FailFast if any byte is
 * still nonzero.
 */
using System;

namespace Obrabex.Common.Crypto
{
    public class Memory
    {
        /// <summary>
        /// Copies len bytes as 8-byte words, four per pass while more than four words remain, then
        /// single words, then a 4-, 2- and 1-byte tail chosen from len % 8. Example: len = 45 gives
        /// l = 5, one four-word pass and one more word (40 bytes), then a tail of 5 = 4 + 1. The
        /// copy runs forward, so the regions must not overlap; len 0 copies nothing.
        /// </summary>
        public static unsafe void memcpy(void* destination, void* source, int len)
        {
            var l = len / 8;

            var s = (ulong*)(source);
            var d = (ulong*)(destination);

            while (l > 4)
            {
                *d = *s; d[1] = s[1]; d[2] = s[2]; d[3] = s[3];
                l -= 4; d += 4; s += 4;
            }
            while (l-- != 0)
                *d++ = *s++;

            var dP = (byte*)d;
            var sP = (byte*)s;

            len %= 8;
            if (len > 0)
            {
                if ((len & 4) != 0)
                {
                    *(int*)(dP) = (int)*(uint*)(sP);
                    dP += 4; sP += 4;
                }
                if ((len & 2) != 0)
                {
                    *(ushort*)dP = *(ushort*)sP;
                    dP += 2; sP += 2;
                }
                if ((len & 1) != 0)
                    *dP++ = *sP++;
            }
        }

        /// <summary>
        /// Returns true when the first len bytes are equal; it ORs the XOR of every byte pair and
        /// reads all len bytes instead of stopping at the first difference. len 0 returns true.
        /// </summary>
        public static unsafe bool memequal(void* c1, void* c2, int len)
        {
            var x = 0;
            var b1 = (byte*)c1;
            var b2 = (byte*)c2;
          
            for (var i = 0; i < len; i++)
                x |= b1[i] ^ b2[i];
            return x == 0;
        }

        /// <summary>
        /// Returns the difference of the first unequal byte pair as unsigned values, e.g. 0x10
        /// against 0x20 gives -16, or 0 when all len bytes match.
        /// </summary>
        public static unsafe int memcmp(void* c1, void* c2, int len)
        {
            var b1 = (byte*)c1;
            var b2 = (byte*)c2;
          
            for (var i = 0; i < len; i++)
                if (b1[i] != b2[i])
                    return b1[i] - b2[i];
            return 0;
        }

        public static unsafe void memcpy(IntPtr dest, IntPtr src, int len)
        {
            memcpy(dest.ToPointer(), src.ToPointer(), len);
        }

        /// <summary>
        /// Exchanges length bytes between the two buffers one byte at a time, advancing both
        /// pointers together.
        /// </summary>
        public static unsafe void memswap(byte* b1, byte* b2, int length)
        {
            for (int i = 0; i < length; i++)
            {
                var b = *b1;
                *b1++ = *b2;
                *b2++ = b;
            }
        }

        public static unsafe void memzero(byte[] data)
        {
            // Null or empty arrays are skipped; otherwise the array stays pinned while the pointer
            // overload wipes it.
            if (data == null || data.Length == 0)
                return;
            fixed (byte* p = data)
                memzero(p, data.Length);
        }

        public static unsafe void memzero(System.IntPtr dest, int len)
        {
            if (dest != IntPtr.Zero && len > 0)
                memzero(dest.ToPointer(), len);
        }

        public static unsafe void memzero(void* dest, int len)
        {
            if ((((IntPtr)dest) != IntPtr.Zero) && len > 0)
            {
                // Windows uses the native ZeroMemory; elsewhere a plain byte loop writes the
                // zeros.
                if (CryptoFactory.IsWindows)
                    NativeMethods.ZeroMemory(new IntPtr(dest), (uint)len);
                else
                {
                    var l = len;
                    var _dest = (byte*)dest;
                    while (l > 0)
                    {
                        *_dest++ = 0;
                        --l;
                    }
                }

                // ORs all wiped bytes together, so a single nonzero byte is enough to trigger
                // FailFast below.
                var zero = 0;
                var check = (byte*)dest;
                while (len-- > 0)
                    zero |= *check++;

                // Verify the memory is actually zeroed
                if (zero > 0)
                    Environment.FailFast("Secret sanitization error.");
            }
        }
    }
}
