/*
 * Holds a package's offline access record and grants the media key without a server, when the
 * caller supplies the protector secret. A creator builds it from a plaintext media key, and
 * ToArray or AddExtensions then store it as XML, with the key AES-encrypted under a SHA-256 hash
 * of the protector. A reader loads that XML from bytes or from a container extension.
 * AccessOffline then decrypts the key, checks the validity window and checks that the stored
 * policy notes were accepted, in that order. The first failing check throws an
 * OfflineMediaException with a CPFaultSubCode.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    /// <summary>
    /// Offline access data of a package: creator, media id, properties and policy notes in clear,
    /// the media key encrypted under a protector secret (the media key itself when written by the
    /// creator). It travels in MediaContents.OfflineData and as a container header extension.
    /// AccessOffline needs the same secret as password.
    /// </summary>
    public class MediaOfflineInformationBase : IExtensionHandler
    {
        /// <summary>Id of the container header extension that carries the offline data.</summary>
        public static readonly Guid OfflineExtensionId = new Guid("5d0f7c1e-3b2a-4c47-9f6e-0a41c0ffe041");

        /// <summary>
        /// One serializer for OfflineData is shared by load and serialize, because XmlSerializer
        /// construction is costly.
        /// </summary>
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(OfflineData));
        /// <summary>
        /// Null means no usable offline data. IsEmpty, CreatorInfo, GetPolicyNotes and
        /// AccessOffline all test it.
        /// </summary>
        private OfflineData _data;

        public MediaOfflineInformationBase()
        {
        }

        /// <summary>
        /// Empty or null data leaves the instance empty. Malformed XML makes the constructor throw
        /// rather than produce an empty instance.
        /// </summary>
        public MediaOfflineInformationBase(OfflineMediaId mid, byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                load(data);
                // Data of another media does not open this one.
                if (mid != null && _data.Id != null && _data.Id.MediaGuid != mid.MediaGuid)
                {
                    // The whole record is dropped, so IsEmpty becomes true. When either id is
                    // missing, the data is kept unchecked.
                    _data = null;
                }
            }
        }

        public MediaOfflineInformationBase(OfflineUserInfo creatorInfo, DEMOffline offline, OfflineMediaId mid, Secret mediaKey, OfflineMediaProperties properties)
        {
            // MediaKey holds its own Copy() of the caller's key. EncryptedKey stays null until
            // ToArray writes a serialized copy, so AccessOffline on this instance finds no
            // encrypted key and refuses.
            _data = new OfflineData
            {
                MediaKey = mediaKey?.Copy(),
                Id = mid,
                CreatorInfo = creatorInfo,
                Properties = properties,
                Description = properties?.Description
            };
        }

        public bool IsEmpty => _data == null;

        public OfflineUserInfo CreatorInfo => _data?.CreatorInfo;

        /// <summary>The stored notes with the given ids (all notes when ids is null).</summary>
        public OfflinePolicyNote[] GetPolicyNotes(string[] ids)
        {
            // Returns null when there is no data or no notes. A non-null ids keeps stored order
            // and skips ids that match no note.
            var notes = _data?.PolicyNotes;
            if (notes == null || ids == null)
            {
                return notes;
            }
            return notes.Where(n => ids.Contains(n.Id)).ToArray();
        }

        /// <summary>
        /// Throws InvalidOperationException when empty. Every later refusal disposes the decrypted
        /// key before throwing, and on success the returned info holds the only reference to it.
        /// </summary>
        public OfflineMediaAccessInfo AccessOffline(Secret password, string[] acceptedPolicyIds)
        {
            if (_data == null)
            {
                throw new InvalidOperationException("No offline data");
            }

            var restrictions = _data.Properties?.Restrictions;
            // The key is null when no encrypted key was stored, when no password was given, or
            // when decryptKey rejects the password. All of these are reported as
            // UnknownUsernameOrPassword.
            var key = _data.EncryptedKey == null || password == null ? null : decryptKey(_data.EncryptedKey, _data.KeyCheck, password);
            if (key == null)
            {
                throw new OfflineMediaException("Unknown username or password", CPFaultSubCode.UnknownUsernameOrPassword, null, restrictions);
            }

            var now = DateTime.UtcNow;
            // A null bound compares false in these lifted comparisons, so a missing NotBeforeUtc
            // or NotAfterUtc sets no limit.
            if (_data.Properties?.NotBeforeUtc > now)
            {
                key.Dispose();
                throw new OfflineMediaException("The media is not yet valid", CPFaultSubCode.NotYetValid, null, restrictions);
            }
            if (_data.Properties?.NotAfterUtc < now)
            {
                key.Dispose();
                throw new OfflineMediaException("The media has expired", CPFaultSubCode.Expired, null, restrictions);
            }

            // Collects every note id not in acceptedPolicyIds, and a null list requires them all.
            // For example, notes A and B with accepted [A] give [B], which the exception carries.
            var required = (_data.PolicyNotes ?? new OfflinePolicyNote[0])
                .Select(n => n.Id)
                .Where(id => acceptedPolicyIds == null || !acceptedPolicyIds.Contains(id))
                .ToArray();
            if (required.Length > 0)
            {
                key.Dispose();
                throw new OfflineMediaException("Policy notes must be accepted", CPFaultSubCode.PolicyNoteMustBeAccepted, required, restrictions);
            }

            return new OfflineMediaAccessInfo
            {
                Id = _data.Id,
                Key = key,
                Description = _data.Description,
                Sensitivity = _data.Sensitivity,
                ClassificationDisplayName = _data.ClassificationDisplayName,
                Restrictions = restrictions
            };
        }

        /// <summary>The offline data to store; null when there is none.</summary>
        public OfflineData GetOfflineData() => _data;

        /// <summary>Adds the offline data, protected by the media key, as a header extension.</summary>
        public void AddExtensions(IContainer container)
        {
            // Only an instance built with a media key writes the extension. Because the protector
            // is that same key, the extension opens only with the media key as AccessOffline's
            // password.
            if (_data?.MediaKey != null)
            {
                container.AddExtension(OfflineExtensionId, _data.ToArray(_data.MediaKey));
            }
        }

        public void ReadExtension(IContainer container, Guid extensionId, byte[] data)
        {
            // Other extension ids are ignored. Unlike the byte-array constructor, this path does
            // not compare media GUIDs and replaces any data already held.
            if (extensionId == OfflineExtensionId && data != null)
            {
                load(data);
            }
        }

        /// <summary>
        /// MediaKey is XmlIgnore, so loaded data never carries a plaintext key and the key must
        /// come from AccessOffline.
        /// </summary>
        private void load(byte[] data)
        {
            using (var ms = new MemoryStream(data, false))
            {
                _data = (OfflineData)s_serializer.Deserialize(ms);
            }
        }

        /// <summary>
        /// Returns null both when KeyCheck does not match and when decryption throws a
        /// CryptographicException, such as bad padding from a wrong password.
        /// </summary>
        private static Secret decryptKey(byte[] encrypted, byte[] check, Secret password)
        {
            try
            {
                using (var aes = CryptoFactory.CreateAES())
                {
                    aes.Key = OfflineData.DeriveKey(password);
                    // The layout is the one ToArray writes: a 16-byte IV first, then the
                    // ciphertext.
                    aes.IV = encrypted.Take(16).ToArray();
                    using (var dec = aes.CreateDecryptor())
                    {
                        var plain = dec.TransformFinalBlock(encrypted, 16, encrypted.Length - 16);
                        // A null stored check is compared as an empty array, which never equals
                        // the 8-byte check, so such a key is always rejected.
                        if (!OfflineData.Check(plain).SequenceEqual(check ?? new byte[0]))
                        {
                            Secret.Zeroize(plain);
                            return null;
                        }
                        var key = Secret.FromByteArray(plain).Protect();
                        Secret.Zeroize(plain);
                        return key;
                    }
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>The stored form of the offline data.</summary>
        [Serializable]
        [XmlRoot("OfflineData", Namespace = "http://sdx.obrabex.com/namespace/offline/1")]
        public class OfflineData
        {
            /// <summary>
            /// XmlSerializer names elements after these public fields, so renaming or reordering
            /// them changes the stored XML format.
            /// </summary>
            public OfflineMediaId Id;
            public OfflineUserInfo CreatorInfo;
            public OfflineMediaProperties Properties;
            public OfflinePolicyNote[] PolicyNotes;
            public string Description;
            public int Sensitivity;
            public string ClassificationDisplayName;
            /// <summary>
            /// The IV followed by the AES ciphertext of the media key.
            /// </summary>
            public byte[] EncryptedKey;
            /// <summary>
            /// The first 8 bytes of the SHA-256 of the plaintext media key, used to tell a wrong
            /// password from a right one.
            /// </summary>
            public byte[] KeyCheck;
            [XmlIgnore]
            public Secret MediaKey;

            /// <summary>The XML form, with the media key encrypted under the protector secret.</summary>
            public byte[] ToArray(Secret protector)
            {
                // With no plaintext key, the record is written as it is, keeping any EncryptedKey
                // and KeyCheck it was loaded with.
                if (MediaKey == null)
                {
                    return serialize(this);
                }
                // A shallow copy receives the encrypted fields, so this instance's EncryptedKey
                // and KeyCheck are left unchanged.
                var copy = (OfflineData)MemberwiseClone();
                using (var plain = MediaKey.Copy().Unprotect())
                using (var aes = CryptoFactory.CreateAES())
                {
                    var raw = plain.ToArray();
                    aes.Key = DeriveKey(protector);
                    // A fresh IV on each call means two serializations of the same key give
                    // different ciphertexts.
                    aes.GenerateIV();
                    using (var enc = aes.CreateEncryptor())
                    {
                        copy.EncryptedKey = aes.IV.Concat(enc.TransformFinalBlock(raw, 0, raw.Length)).ToArray();
                    }
                    copy.KeyCheck = Check(raw);
                    Secret.Zeroize(raw);
                }
                return serialize(copy);
            }

            /// <summary>
            /// One SHA-256 pass over the secret's raw bytes gives a 32-byte AES key, so a secret of
            /// any length yields the same key every time.
            /// </summary>
            internal static byte[] DeriveKey(Secret secret)
            {
                using (var plain = secret.Copy().Unprotect())
                using (var sha = CryptoFactory.CreateSHA256())
                {
                    var raw = plain.ToArray();
                    var key = sha.ComputeHash(raw);
                    Secret.Zeroize(raw);
                    return key;
                }
            }

            internal static byte[] Check(byte[] key)
            {
                using (var sha = CryptoFactory.CreateSHA256())
                {
                    return sha.ComputeHash(key).Take(8).ToArray();
                }
            }

            private static byte[] serialize(OfflineData data)
            {
                using (var ms = new MemoryStream())
                {
                    s_serializer.Serialize(ms, data);
                    return ms.ToArray();
                }
            }
        }
    }
}
