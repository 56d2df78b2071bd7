/*
 * Keychain stores tagged, numbered keys; CreateKeyring gathers all entries of one tag, compared
 * without case, into a Keyring. The Keyring encrypts and signs with the tag's highest key id and
 * decrypts with whatever id the data carries, so older keys still open older data. DecryptKeyValue
 * and DecryptSubstrings route "tag:base64" text through such a keyring. Values without a known tag
 * fall back to Secret.FromXmlString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obrabex.Common.Crypto
{
    /// <summary>Keys of one tag, by id: encrypts with the newest (DefaultKeyId), decrypts with the one named in the data.</summary>
    public interface IKeyring
    {
        int DefaultKeyId { get; }
        Secret GetKeyCopy(int keyId);
        /// <summary>Output: key id (4 bytes), IV (16), AES-CBC ciphertext.</summary>
        byte[] Encrypt(byte[] data, int offset, int count);
        Secret Decrypt(byte[] data, int offset, int count);
        /// <summary>HMAC-SHA256 with the default key.</summary>
        byte[] Sign(byte[] data);
        bool Verify(byte[] data, int offset, int count, byte[] signature);
    }

    public interface IKeychain
    {
        KeychainEntry Find(string tag);
        IKeyring CreateKeyring(string tag);
        /// <summary>"tag:base64" of a keyring's Encrypt output when tag is known, else the Secret.FromXmlString form.</summary>
        Secret DecryptKeyValue(string value);
        /// <summary>Replaces every "{crypt:tag:base64}" in the text with its escaped clear text.</summary>
        string DecryptSubstrings(string text, Func<string, string> escape);
    }

    public class KeychainEntry
    {
        private readonly Secret _key;

        public KeychainEntry(string tag, int keyId, Secret key)
        {
            Tag = tag;
            KeyId = keyId;
            // Each entry keeps its own protected copy and hands out only further copies, so
            // callers never hold the stored instance.
            _key = key.Copy().Protect();
        }

        public string Tag { get; }
        public int KeyId { get; }
        public Secret GetKeyCopy() => _key.Copy();
    }

    public class Keychain : IKeychain
    {
        private readonly List<KeychainEntry> _entries = new List<KeychainEntry>();

        public void Add(KeychainEntry entry) => _entries.Add(entry);

        /// <summary>The entry with the highest key id for the tag, or null.</summary>
        public KeychainEntry Find(string tag) =>
            _entries.Where(e => string.Equals(e.Tag, tag, StringComparison.OrdinalIgnoreCase)).OrderByDescending(e => e.KeyId).FirstOrDefault();

        public IKeyring CreateKeyring(string tag)
        {
            var entries = _entries.Where(e => string.Equals(e.Tag, tag, StringComparison.OrdinalIgnoreCase)).ToList();
            // An unknown tag throws KeyNotFoundException; a found keyring gets a snapshot list, so
            // entries added later do not reach it.
            if (entries.Count == 0)
                throw new KeyNotFoundException("No key with tag '" + tag + "'");
            return new Keyring(entries);
        }

        public Secret DecryptKeyValue(string value)
        {
            // A null value yields -1 and falls through to FromXmlString. So does a leading colon
            // or a tag that has no entry: "x:AAAA" with no "x" key is not decrypted here.
            var colon = value?.IndexOf(':') ?? -1;
            if (colon > 0 && Find(value.Substring(0, colon)) != null)
            {
                // A malformed base64 payload throws FormatException.
                var data = Convert.FromBase64String(value.Substring(colon + 1));
                return CreateKeyring(value.Substring(0, colon)).Decrypt(data, 0, data.Length);
            }
            return Secret.FromXmlString(value);
        }

        public string DecryptSubstrings(string text, Func<string, string> escape)
        {
            if (text == null)
                return null;
            // The tag excludes ':' and braces, and the payload allows only base64 characters:
            // "{crypt:db:QUJD}" is decrypted as "db:QUJD".
            return Regex.Replace(text, @"\{crypt:([^:{}]+):([A-Za-z0-9+/=]+)\}", m =>
            {
                using (var s = DecryptKeyValue(m.Groups[1].Value + ":" + m.Groups[2].Value).Unprotect())
                {
                    // Clear text is decoded as UTF-8; escape adapts it to the surrounding text,
                    // and a null escape inserts it unchanged.
                    var clear = System.Text.Encoding.UTF8.GetString(s.ToArray());
                    return escape == null ? clear : escape(clear);
                }
            });
        }

        private sealed class Keyring : IKeyring
        {
            private readonly List<KeychainEntry> _entries;

            public Keyring(List<KeychainEntry> entries)
            {
                _entries = entries;
            }

            /// <summary>
            /// Never empty, because CreateKeyring refuses a tag with no entries.
            /// </summary>
            public int DefaultKeyId => _entries.Max(e => e.KeyId);

            public Secret GetKeyCopy(int keyId)
            {
                // If one id appears twice, the first entry added wins.
                var entry = _entries.FirstOrDefault(e => e.KeyId == keyId);
                if (entry == null)
                    throw new KeyNotFoundException("Key id " + keyId + " not found");
                return entry.GetKeyCopy();
            }

            public byte[] Encrypt(byte[] data, int offset, int count)
            {
                // A fresh random IV is drawn for every call, so equal inputs encrypt differently.
                var iv = new byte[16];
                CryptoFactory.Random.GetBytes(iv);
                using (var key = GetKeyCopy(DefaultKeyId))
                using (var aes = CryptoFactory.CreateAES())
                using (var t = CryptoUtil.CreateCryptor(aes, true, key, iv))
                {
                    var cipher = t.TransformFinalBlock(data, offset, count);
                    // The key id goes first in host byte order via BitConverter; PKCS7 pads the
                    // ciphertext to whole 16-byte blocks, so 10 bytes of input give 4 + 16 + 16 =
                    // 36 bytes.
                    var result = new byte[20 + cipher.Length];
                    BitConverter.GetBytes(DefaultKeyId).CopyTo(result, 0);
                    iv.CopyTo(result, 4);
                    cipher.CopyTo(result, 20);
                    return result;
                }
            }

            public Secret Decrypt(byte[] data, int offset, int count)
            {
                // 36 = 4-byte id + 16-byte IV + one cipher block, the shortest output Encrypt can
                // produce.
                if (count < 36)
                    throw new InvalidDataException("Encrypted data too short");
                var iv = new byte[16];
                Buffer.BlockCopy(data, offset + 4, iv, 0, 16);
                // The id stored in the data picks the key; an id not in this keyring throws
                // KeyNotFoundException.
                using (var key = GetKeyCopy(BitConverter.ToInt32(data, offset)))
                using (var aes = CryptoFactory.CreateAES())
                using (var t = CryptoUtil.CreateCryptor(aes, false, key, iv))
                {
                    // A wrong key or damaged data normally shows up here as a padding failure.
                    var clear = t.TransformFinalBlock(data, offset + 20, count - 20);
                    // The clear bytes are wrapped and protected, and the plain array is wiped
                    // whether or not that succeeds.
                    try { return Secret.FromByteArray(clear, SecretProtection.none).Protect(); }
                    finally { Secret.Zeroize(clear); }
                }
            }

            /// <summary>
            /// The signature is the bare 32-byte HMAC with no key id, which is why Verify has to
            /// try every key.
            /// </summary>
            public byte[] Sign(byte[] data) => hmac(DefaultKeyId, data, 0, data.Length);

            /// <summary>
            /// Accepts the signature if any key of the tag reproduces it; each comparison is
            /// constant-time, but the search stops at the first match.
            /// </summary>
            public bool Verify(byte[] data, int offset, int count, byte[] signature) =>
                _entries.Any(e => CryptoUtil.AreEqual(hmac(e.KeyId, data, offset, count), signature));

            private byte[] hmac(int keyId, byte[] data, int offset, int count)
            {
                // The unprotected key bytes are zeroed after hashing, even if ComputeHash throws.
                using (var key = GetKeyCopy(keyId).Unprotect())
                using (var h = CryptoFactory.CreateHMACSHA256())
                {
                    var k = key.ToArray();
                    try
                    {
                        h.Key = k;
                        return h.ComputeHash(data, offset, count);
                    }
                    finally { Secret.Zeroize(k); }
                }
            }
        }
    }
}
