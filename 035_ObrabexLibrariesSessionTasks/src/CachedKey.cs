/*
 * Holds one cached data encryption key with the XML-serializable metadata that goes with it, and
 * converts it into a Cp.MediaAccessInfo for callers. The secret lives only in the private _key
 * field. It is set by the keyed constructors, or by the XML serializer through _x_key, and is read
 * back through Key. Validity depends only on the attached KeyRestrictions, and Dispose releases
 * the held secret.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Cp = Obrabex.Sdx.ClientServer.CSLib.cp.v1;


namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// A class containing a cached Data Encryption Key (DEK) a.k.a mediaId
    /// </summary>
    public sealed class CachedKey : IDisposable
    {
        /// <summary>
        /// Set only to the result of Copy().Protect() on an incoming secret. It stays null after
        /// the parameterless constructor until _x_key is assigned.
        /// </summary>
        private Secret _key;
        private KeyIdentifier _id;
        /// <summary>
        /// Makes Dispose dispose the secret at most once per instance.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; every field starts unset and
        /// IsPersistent is false.
        /// </summary>
        public CachedKey()
        {

        }

        /// <summary>
        /// Creates a non-persistent entry, the same as passing persist false to the three-argument
        /// overload.
        /// </summary>
        public CachedKey(KeyIdentifier keyId, Secret key) : this(keyId, key, false)
        {

        }

        public CachedKey(KeyIdentifier keyId, Secret key, bool persist)
        {
            _id = keyId;
            IsPersistent = persist;
            _key = key.Copy().Protect();
        }

        /// <summary>
        /// Key is disposed only on the first call made with disposing true. _disposed is set even
        /// when disposing is false, so a later call then skips the secret.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Key != null)
                    {
                        Key.Dispose();
                    }
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// Left out of the XML, so an entry read back from XML has IsPersistent false.
        /// </summary>
        [XmlIgnore]
        public bool IsPersistent
        {
            get;
            set;
        }

        [XmlElement("dirHash")]
        public Cp.HashInfo DirectoryHash { get; set; }

        [XmlElement("keyRestrictions")]
        public KeyRestrictions Restrictions { get; set; }

        [XmlElement("id")]
        public KeyIdentifier Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// The getter wraps the current _key in a SecretSerializerXmlBinary. The setter stores a
        /// protected copy of the value's Secret, and its cast throws InvalidCastException unless
        /// the value is a SecretSerializerProtected or a derived type.
        /// </summary>
        [XmlElement("dek")]
        public SecretSerializerXmlBinary _x_key
        {
            get
            {
                return new SecretSerializerXmlBinary(_key);
            }
            set
            {
                _key = ((SecretSerializerProtected)value).Secret.Copy().Protect();
            }
        }

        [XmlElement("userInfo")]
        public Cp.UserAccountInfo UserInfo { get; set; }

        [XmlElement("restrictions")]
        public Cp.Restriction[] RestrictionList { get; set; }

        [XmlElement("creatorInfo")]
        public Cp.CreatorInfo CreatorInfo { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("mediaId")]
        public Cp.MediaId MediaId { get; set; }

        [XmlAttribute("sensitivity")]
        public int Sensitivity { get; set; }

        /// <summary>
        /// XmlSerializer skips read-only properties, so the secret reaches XML only through _x_key.
        /// </summary>
        public Secret Key
        {
            get
            {
                return _key;
            }
        }

        /// <summary>
        /// True when no restrictions are attached or the attached ones have not expired.
        /// </summary>
        public bool IsValid {
            get
            {
                return Restrictions == null || !this.Restrictions.IsExpired;
            }
        }

        /// <summary>
        /// Includes only the identifier and the persistence flag, so the secret is not part of the
        /// text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Id={0} Persistent={1}", _id, this.IsPersistent);
            return sb.ToString();
        }
        /// <summary>
        /// Status is set to Active whatever IsValid returns. Key is passed as Key.Copy(), while the
        /// other members are assigned as the same object references.
        /// </summary>
        public Cp.MediaAccessInfo ToMediaAccessInfo()
        {
            return new Cp.MediaAccessInfo
            {
                CreatorInfo = this.CreatorInfo,
                Description = this.Description,
                Key = this.Key.Copy(),
                Status = Cp.MediaStatus.Active,
                RestrictionList = this.RestrictionList,
                Sensitivity = this.Sensitivity,
                Id = this.MediaId,
                DirectoryHash = this.DirectoryHash,
                UserInfo = this.UserInfo
            };
        }

        #region IDisposable...

        /// <summary>
        /// After the first call, further calls do nothing more to the secret.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
