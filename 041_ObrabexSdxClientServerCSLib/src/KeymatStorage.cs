using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    /// <summary>
    /// A store of keymat that has expired, but can't be re-keyed on the client because its private key is
    /// unavailable.  This could be because the source client was on a remote CP that is now unavailable.
    /// 
    /// When the client gets a new key during re-keying, it searches the store for a matching key to use
    /// instead of the new key.  This is particularly important for any offline information that has been
    /// stored, because this has a fixed KeyId and KEK, which the CP may no longer be able to provide.
    /// </summary>
    public class KeymatStorage
    {
        /// <summary>
        /// The maximum number of keys in the store.
        /// </summary>
        public const int MAX_KEYS = 1024;

        /// <summary>
        /// Thumbprint of the certificate whose private key decrypts every stored KEK; all keys in
        /// the store belong to this one certificate.
        /// </summary>
        private string _certThumbprint;
        private readonly List<KeyInfo> _ki = new List<KeyInfo>();
        private bool _dirty;
        private int _maxKeys;

        public bool IsDirty
        {
            get { return _dirty; }
        }

        public void ClearDirty()
        {
            _dirty = false;
        }

        public void Clear() {
            _ki.Clear();
        }

        public KeymatStorage(int maxKeys = MAX_KEYS)
        {
            _maxKeys = maxKeys;
        }

        public int Count {
            get { return _ki.Count; }
        }

        /// <summary>
        /// Takes the first unexpired key of the given algorithm out of the store and unwraps it.
        /// Returns false when no such key exists or the certificate differs from the one the keys
        /// were stored under.
        /// </summary>
        public bool TryDequeueKey(EncryptionAlgorithm algorithm, X509Certificate2 certificate, out PackedKeyWithId keyWithId)
        {
            keyWithId = null;

            var now = DateTime.UtcNow;
            // A key stays usable for 15 minutes past its NotAfterUtc, so a key stored at 10:00
            // with NotAfterUtc 10:05 can still be dequeued until 10:20.
            var key = _ki.FirstOrDefault(k => k.Algorithm == algorithm && k.NotAfterUtc.AddMinutes(15) > now);

            if (key == null || certificate?.Thumbprint != _certThumbprint) {
                return false;
            }

            // The KEK is decrypted before the key is removed, so a decryption failure throws and
            // leaves the key in the store.
            using (var kek = EncryptionKeyHelper.DecryptWithCertificate(certificate, Secret.FromByteArray(key.EncryptedKEK))) {
                if (_ki.Remove(key)) _dirty = true;
                using (var unprotectedWrappedKey = Secret.FromByteArray(key.WrappedKey, SecretProtection.WindowsDataProtectionApi).Unprotect(kek)) {
                    keyWithId = new PackedKeyWithId(key.KeyId, EncryptionKeyHelper.PackKey(key.Algorithm, unprotectedWrappedKey));
                    return true;
                }
            }
        }

        /// <summary>
        /// Adds keys wrapped under one shared KEK. A different certificate discards all existing
        /// keys, because their KEKs can only be decrypted with the old certificate's private key.
        /// </summary>
        public void EnqueueKeys(X509Certificate2 certificate, cp.v1.MediaEncryptedKeys keys)
        {
            if (certificate.Thumbprint != _certThumbprint) {
                _certThumbprint = certificate.Thumbprint;
                _dirty = true;
                _ki.Clear();
            }
            var now = DateTime.UtcNow;
            _ki.AddRange(keys.Keys.Select(k => new KeyInfo
            {
                EncryptedKEK = keys.KEK,
                WrappedKey = k.WrappedKeyValue,
                Algorithm = (EncryptionAlgorithm)k.KeyType,
                KeyId = k.KeyId,
                // keys that have already expired are kept for another minute
                NotAfterUtc = now > k.NotAfterUtc ? now.AddSeconds(60) : k.NotAfterUtc
            }));

            // Oldest entries sit at the front of the list, so trimming keeps the most recently
            // added keys. With 1024 allowed and 1030 present, the first 6 are removed.
            if (_ki.Count > _maxKeys) {
                _ki.RemoveRange(0, _ki.Count - _maxKeys);
            }

            _dirty = true;
        }

        public void Save(Stream stream) {
            ToXElement().Save(stream);
            ClearDirty();
        }

        public static KeymatStorage Load(Stream stream, int maxKeys = MAX_KEYS) {
            return FromXElement(XElement.Load(stream), maxKeys);
        }

        /// <summary>
        /// Reads the layout written by ToXElement. A key whose kekId has no matching kek element
        /// makes the dictionary lookup throw.
        /// </summary>
        public static KeymatStorage FromXElement(XElement xe, int maxKeys = MAX_KEYS)
        {
            if (xe == null) { throw new ArgumentNullException(nameof(xe)); }
            var keks = xe.Element("keks").Elements("kek").ToDictionary(e => (int)e.Attribute("kekId"), e => Convert.FromBase64String(e.Value));
            var ks = new KeymatStorage(maxKeys)
            {
                _certThumbprint = (string)xe.Attribute("thumbprint"),
                _dirty = false
            };

            ks._ki.AddRange(xe.Element("keys").Elements("key")
                .Select(x => new KeyInfo
                {
                    EncryptedKEK = keks[(int)x.Attribute("kekId")],
                    NotAfterUtc = ((DateTime)x.Attribute("notAfter")).ToUniversalTime(),
                    WrappedKey = Convert.FromBase64String(x.Value),
                    Algorithm = (EncryptionAlgorithm)(int)x.Attribute("alg"),
                    KeyId = (string)x.Attribute("keyId")
                })
            );

            // drop any expired keys out of the storage on load
            if (ks._ki.RemoveAll(x => x.NotAfterUtc < DateTime.UtcNow) > 0) {
                ks._dirty = true; // if keys were discarded, mark us as dirty
            }

            return ks;
        }

        /// <summary>
        /// Each distinct encrypted KEK is written once, and keys refer to it by index. Distinct and
        /// IndexOf compare the arrays by reference, so identical bytes in separate arrays are
        /// written as separate entries.
        /// </summary>
        public XElement ToXElement()
        {
            var now = DateTime.UtcNow;
            // Only keys whose NotAfterUtc is still in the future are written, without the
            // 15-minute grace that TryDequeueKey allows.
            var keys = _ki.Where(x => x.NotAfterUtc > now).ToList();
            var keks = keys.Select(x => x.EncryptedKEK).Distinct().ToArray();

            return new XElement("KStorage", _certThumbprint == null ? null : new XAttribute("thumbprint", _certThumbprint),
                new XElement("keks", keks.Select((i, n) =>
                    new XElement("kek", new XAttribute("kekId", n), Convert.ToBase64String(i)))
                ),
                new XElement("keys", keys
                    .Select(k => new XElement("key",
                        new XAttribute("kekId", Array.IndexOf(keks, k.EncryptedKEK)),
                        new XAttribute("keyId", k.KeyId),
                        new XAttribute("notAfter", k.NotAfterUtc),
                        new XAttribute("alg", (int)k.Algorithm),
                        Convert.ToBase64String(k.WrappedKey)))
                )
            );
        }

        private class KeyInfo
        {
            public EncryptionAlgorithm Algorithm;
            public string KeyId;
            public DateTime NotAfterUtc;
            public byte[] WrappedKey;
            public byte[] EncryptedKEK;
        }
    }
}
