/*
 * Byte-level helpers shared by the crypto code. CreateCryptor unprotects a copy of a Secret key
 * only long enough to build a cipher transform, then zeroes the plain bytes. ProcessSingleBlock
 * builds on it, switching the algorithm to ECB without padding for one call and restoring the
 * caller's settings afterwards. The remaining helpers compare, hex-encode and ASCII-fold data.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Obrabex.Common.Crypto
{
    public static class CryptoUtil
    {
        /// <summary>Compares in time that depends only on the length.</summary>
        public static bool AreEqual(byte[] a, byte[] b)
        {
            // Two nulls are equal; exactly one null is not.
            if (a == null || b == null)
                return a == b;
            // A length mismatch returns at once, so only the length affects timing.
            if (a.Length != b.Length)
                return false;
            int diff = 0;
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }

        public static string ToHex(byte[] data)
        {
            if (data == null)
                return null;
            // Two lowercase digits per byte: { 0x0A, 0xFF } gives "0aff" and an empty array gives
            // "".
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static byte[] FromHex(string hex) => Secret.ParseHexString(hex);

        /// <summary>Folds text to ASCII: accents dropped, other non-ASCII characters become '?'.</summary>
        public static string Asciify(string text)
        {
            if (text == null)
                return null;
            var sb = new StringBuilder(text.Length);
            // Decomposition splits "é" into 'e' plus a combining accent, a NonSpacingMark that is
            // dropped, giving "e". "ß" does not decompose and becomes "?".
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (c < 128)
                    sb.Append(c);
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append('?');
            }
            return sb.ToString();
        }

        /// <summary>Encrypts or decrypts exactly one block (ECB, no padding) with the key.</summary>
        public static byte[] ProcessSingleBlock(SymmetricAlgorithm algorithm, bool encrypt, Secret key, byte[] block)
        {
            var mode = algorithm.Mode;
            var padding = algorithm.Padding;
            try
            {
                algorithm.Mode = CipherMode.ECB;
                algorithm.Padding = PaddingMode.None;
                // With no padding, the block's length must be a whole number of cipher blocks or
                // the transform throws.
                using (var t = CreateCryptor(algorithm, encrypt, key, null))
                    return t.TransformFinalBlock(block, 0, block.Length);
            }
            finally
            {
                // Runs even when the transform throws, so the caller's algorithm keeps its own
                // mode and padding.
                algorithm.Mode = mode;
                algorithm.Padding = padding;
            }
        }

        /// <summary>Creates a transform in the algorithm's mode from a protected or plain key.</summary>
        public static ICryptoTransform CreateCryptor(SymmetricAlgorithm algorithm, bool encrypt, Secret key, byte[] iv)
        {
            byte[] k = null;
            try
            {
                // The plain key bytes are zeroed in the finally block once the transform exists,
                // even if creating it throws.
                using (var plain = key.Copy().Unprotect())
                    k = plain.ToArray();
                return encrypt ? algorithm.CreateEncryptor(k, iv) : algorithm.CreateDecryptor(k, iv);
            }
            finally
            {
                Secret.Zeroize(k);
            }
        }
    }
}
