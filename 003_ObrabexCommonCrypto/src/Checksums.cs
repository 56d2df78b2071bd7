/*
 * The CRC-32 methods share one 256-entry lookup table built once at type initialization, and each
 * inverts the seed on entry and the result on exit. SipHash and MurmurHash read 64-bit words with
 * BitConverter and Buffer.BlockCopy, so byte order follows the host, little-endian on x86 and x64.
 * The two also share rotl, and MurmurHash packs its two 64-bit halves into a Guid. Djb2Hash uses
 * only wrapping 32-bit arithmetic, with no table or key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Common.Crypto
{
    /// <summary>
    /// Non-cryptographic checksums: CRC-32 (IEEE, zlib chaining: the seed is a previous result) over a
    /// string's UTF-16LE code units or over bytes, MurmurHash3 x64 128-bit, djb2 and SipHash-2-4.
    /// </summary>
    public static class Checksums
    {
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// Entry n is byte n after eight shift/XOR steps with the reflected polynomial 0xEDB88320;
        /// e.g. table[0] = 0 and table[1] = 0x77073096.
        /// </summary>
        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// Each char is fed low byte first, then high byte, so "A" hashes the bytes 41 00, the same
        /// as Crc32 over the string's UTF-16LE bytes.
        /// </summary>
        public static uint Crc32_Unicode(string text, uint seed)
        {
            // The inversion makes seed 0 the standard CRC and lets a result be passed back in as
            // seed: Crc32(b, Crc32(a, 0)) equals the CRC of a followed by b.
            var crc = ~seed;
            foreach (var ch in text)
            {
                crc = Table[(crc ^ ch) & 0xff] ^ (crc >> 8);
                crc = Table[(crc ^ (uint)(ch >> 8)) & 0xff] ^ (crc >> 8);
            }
            return ~crc;
        }

        /// <summary>
        /// The whole array is covered, from offset 0 through data.Length.
        /// </summary>
        public static uint Crc32(byte[] data, uint seed) => Crc32(data, 0, data.Length, seed);

        public static uint Crc32(byte[] data, int offset, int count, uint seed)
        {
            var crc = ~seed;
            // Covers count bytes from offset; a range past the array end throws
            // IndexOutOfRangeException.
            for (var i = offset; i < offset + count; i++) crc = Table[(crc ^ data[i]) & 0xff] ^ (crc >> 8);
            return ~crc;
        }

        /// <summary>djb2 (hash * 33 + value, from 5381) over 32-bit values.</summary>
        public static int Djb2Hash(IEnumerable<uint> values)
        {
            // Empty input returns 5381; a single value 1 gives 5381 * 33 + 1 = 177574. Overflow
            // wraps, and the final cast can make the result negative.
            uint hash = 5381;
            foreach (var v in values) hash = unchecked(hash * 33 + v);
            return (int)hash;
        }

        /// <summary>
        /// Ints are reinterpreted bit for bit, so -1 hashes like 0xFFFFFFFF.
        /// </summary>
        public static int Djb2Hash(IEnumerable<int> values) => Djb2Hash(values.Select(v => (uint)v));

        /// <summary>SipHash-2-4 of the first length chars as UTF-16LE, keyed by the 16 bytes of key.</summary>
        public static ulong SipHash_Unicode(char[] chars, int length, Guid key)
        {
            // Copies the first length chars as raw bytes; a length larger than the array throws.
            var data = new byte[length * 2];
            Buffer.BlockCopy(chars, 0, data, 0, data.Length);
            // The key halves follow Guid.ToByteArray order, not the order of the Guid's string
            // form.
            var k = key.ToByteArray();
            ulong k0 = BitConverter.ToUInt64(k, 0), k1 = BitConverter.ToUInt64(k, 8);
            ulong v0 = k0 ^ 0x736f6d6570736575UL, v1 = k1 ^ 0x646f72616e646f6dUL, v2 = k0 ^ 0x6c7967656e657261UL, v3 = k1 ^ 0x7465646279746573UL;
            // end is the last full 8-byte boundary; the loop runs one extra time at i == end for
            // the final word, even when nothing is left over. For 6 chars (12 bytes), end = 8:
            // word 0 is full, and word 8 carries bytes 8 to 11 plus the length.
            int end = data.Length & ~7;
            for (int i = 0; i <= end; i += 8)
            {
                ulong m;
                if (i < end) m = BitConverter.ToUInt64(data, i);
                else
                {
                    // The final word puts the total byte length (mod 256) in its top byte and the
                    // 0 to 7 leftover bytes little-endian below it.
                    m = (ulong)data.Length << 56;
                    for (int j = data.Length - 1; j >= end; j--) m |= (ulong)data[j] << (8 * (j - end));
                }
                v3 ^= m;
                // Two compression rounds per word and four finalization rounds below give the 2-4
                // variant; the 0xff XOR into v2 marks finalization.
                sipRound(ref v0, ref v1, ref v2, ref v3);
                sipRound(ref v0, ref v1, ref v2, ref v3);
                v0 ^= m;
            }
            v2 ^= 0xff;
            for (int r = 0; r < 4; r++) sipRound(ref v0, ref v1, ref v2, ref v3);
            return v0 ^ v1 ^ v2 ^ v3;
        }

        private static void sipRound(ref ulong v0, ref ulong v1, ref ulong v2, ref ulong v3)
        {
            // One add-rotate-xor round over the four state words.
            v0 += v1; v1 = rotl(v1, 13); v1 ^= v0; v0 = rotl(v0, 32);
            v2 += v3; v3 = rotl(v3, 16); v3 ^= v2;
            v0 += v3; v3 = rotl(v3, 21); v3 ^= v0;
            v2 += v1; v1 = rotl(v1, 17); v1 ^= v2; v2 = rotl(v2, 32);
        }

        public static Guid Murmur3Hash_128(byte[] data, ulong seed)
        {
            const ulong c1 = 0x87c37b91114253d5UL, c2 = 0x4cf5ad432745937fUL;
            ulong h1 = seed, h2 = seed;
            // Each full 16-byte block is read as two little-endian ulongs, k1 then k2.
            int blocks = data.Length / 16;
            for (int i = 0; i < blocks; i++)
            {
                ulong k1 = BitConverter.ToUInt64(data, i * 16), k2 = BitConverter.ToUInt64(data, i * 16 + 8);
                h1 ^= rotl(k1 * c1, 31) * c2;
                h1 = (rotl(h1, 27) + h2) * 5 + 0x52dce729;
                h2 ^= rotl(k2 * c2, 33) * c1;
                h2 = (rotl(h2, 31) + h1) * 5 + 0x38495ab5;
            }
            ulong t1 = 0, t2 = 0;
            // The 0 to 15 tail bytes are packed little-endian, bytes 0 to 7 into t1 and bytes 8 to
            // 14 into t2. With rest = 3, t1 = d2<<16 | d1<<8 | d0 and t2 = 0.
            int tail = blocks * 16, rest = data.Length & 15;
            for (int i = rest - 1; i >= 8; i--) t2 = (t2 << 8) | data[tail + i];
            for (int i = Math.Min(rest, 8) - 1; i >= 0; i--) t1 = (t1 << 8) | data[tail + i];
            // A tail half is mixed in only if it holds bytes.
            if (rest > 8) h2 ^= rotl(t2 * c2, 33) * c1;
            if (rest > 0) h1 ^= rotl(t1 * c1, 31) * c2;
            // The length is mixed into both halves, so inputs that differ only in trailing zero
            // bytes still hash differently.
            h1 ^= (ulong)data.Length;
            h2 ^= (ulong)data.Length;
            h1 += h2;
            h2 += h1;
            h1 = fmix(h1);
            h2 = fmix(h2);
            h1 += h2;
            h2 += h1;
            // h1's bytes fill the first 8 Guid bytes and h2's the rest; Guid's string form
            // reorders the first 8.
            var result = new byte[16];
            BitConverter.GetBytes(h1).CopyTo(result, 0);
            BitConverter.GetBytes(h2).CopyTo(result, 8);
            return new Guid(result);
        }

        /// <summary>
        /// Every call here uses r between 13 and 33, so neither shift reaches 0 or 64.
        /// </summary>
        private static ulong rotl(ulong x, int r) => (x << r) | (x >> (64 - r));

        /// <summary>
        /// Final avalanche step, applied to each half separately.
        /// </summary>
        private static ulong fmix(ulong k)
        {
            k ^= k >> 33;
            k *= 0xff51afd7ed558ccdUL;
            k ^= k >> 33;
            k *= 0xc4ceb9fe1a85ec53UL;
            return k ^ (k >> 33);
        }
    }
}
