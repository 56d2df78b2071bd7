/*
 * Wraps key material under a key-encryption key in six passes over its 64-bit blocks. Each step
 * encrypts the integrity register A together with one block, then XORs a step counter into A.
 * Unwrap runs the same steps backwards and accepts the result only if A returns to the fixed IV.
 * Both methods reconfigure the caller's algorithm object for raw single-block AES.
 */
using System;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    /// <summary>AES key wrap, RFC 3394 (default IV A6A6A6A6A6A6A6A6).</summary>
    internal static class AesKeyWrap
    {
        private static readonly byte[] s_iv = { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

        public static byte[] Wrap(SymmetricAlgorithm aes, byte[] kek, byte[] data)
        {
            // Input must be whole 64-bit blocks, at least one; the output is one block longer,
            // e.g. 16 bytes wrap to 24.
            if (data.Length % 8 != 0 || data.Length < 8)
                throw new ArgumentOutOfRangeException(nameof(data));
            int n = data.Length / 8;
            // result[0..8] is reserved for A; the data blocks R1..Rn sit after it. b holds A in
            // its first half and the current block in its second.
            var result = new byte[data.Length + 8];
            var b = new byte[16];
            Buffer.BlockCopy(s_iv, 0, b, 0, 8);
            Buffer.BlockCopy(data, 0, result, 8, data.Length);
            using (var enc = createEcb(aes, kek, true))
            {
                for (int j = 0; j < 6; j++)
                    for (int i = 1; i <= n; i++)
                    {
                        // Each step encrypts A || R[i] in place, then the right half becomes the
                        // new R[i].
                        Buffer.BlockCopy(result, i * 8, b, 8, 8);
                        enc.TransformBlock(b, 0, 16, b, 0);
                        // The counter t = n*j + i runs 1..6n; for n = 2 it counts 1 to 12.
                        xorCounter(b, (ulong)(n * j + i));
                        Buffer.BlockCopy(b, 8, result, i * 8, 8);
                    }
            }
            // The final A becomes the first block of the output.
            Buffer.BlockCopy(b, 0, result, 0, 8);
            Secret.Zeroize(b);
            return result;
        }

        public static byte[] Unwrap(SymmetricAlgorithm aes, byte[] kek, byte[] data)
        {
            // At least A plus one block is required: 24 bytes give n = 2.
            if (data.Length % 8 != 0 || data.Length < 16)
                throw new CryptographicException("Invalid wrapped key length");
            // n counts the data blocks, excluding the leading A.
            int n = data.Length / 8 - 1;
            var result = new byte[n * 8];
            var b = new byte[16];
            Buffer.BlockCopy(data, 0, b, 0, 8);
            Buffer.BlockCopy(data, 8, result, 0, n * 8);
            using (var dec = createEcb(aes, kek, false))
            {
                for (int j = 5; j >= 0; j--)
                    for (int i = n; i >= 1; i--)
                    {
                        // The counter is removed before decrypting, in exact reverse of the wrap
                        // order, from t = 6n down to 1.
                        xorCounter(b, (ulong)(n * j + i));
                        Buffer.BlockCopy(result, (i - 1) * 8, b, 8, 8);
                        dec.TransformBlock(b, 0, 16, b, 0);
                        Buffer.BlockCopy(b, 8, result, (i - 1) * 8, 8);
                    }
            }
            // Every byte of A is compared against the IV without stopping early.
            int diff = 0;
            for (int k = 0; k < 8; k++)
                diff |= b[k] ^ s_iv[k];
            Secret.Zeroize(b);
            if (diff != 0)
            {
                // The unwrapped bytes are wiped before the mismatch is reported.
                Secret.Zeroize(result);
                Secret.ThrowBadDataException();
            }
            return result;
        }

        /// <summary>
        /// XORs t big-endian into A: t = 0x0102 flips b[7] by 0x02 and b[6] by 0x01.
        /// </summary>
        private static void xorCounter(byte[] b, ulong t)
        {
            for (int k = 7; k >= 0; k--, t >>= 8)
                b[k] ^= (byte)t;
        }

        private static ICryptoTransform createEcb(SymmetricAlgorithm aes, byte[] kek, bool encrypt)
        {
            // Sets the shared object itself, so its mode and padding stay ECB/None after the call.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            return encrypt ? aes.CreateEncryptor(kek, null) : aes.CreateDecryptor(kek, null);
        }
    }
}
