/*
 * Keeps a refresh token's bytes together with sign-in settings and a renewal time, and saves or
 * loads the whole object as XML through a SecretStream. In memory the bytes are held under
 * SecretProtection.Memory. The XmlToken property converts them to SecretProtection.Xml when
 * writing and converts them back when reading. Assigning Token recomputes RenewAt from the expiry
 * that TokenDetails parses out of the token. Load and Save share one static lock, so file access
 * in this process is serialized, and Dispose zeroizes the byte array.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
    [Serializable]
    public class PersistentRefreshToken : IDisposable
    {
        private static readonly object Lock = new object();
        /// <summary>
        /// Built once and shared by Load and Save, since constructing an XmlSerializer for a type
        /// is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(PersistentRefreshToken));
        private byte[] _token;

        public PersistentRefreshToken()
        {
        }

        public PersistentRefreshToken(Secret token)
        {
            // Assigning through the Token setter rather than the field means RenewAt is computed
            // at construction.
            Token = token.Copy().Protect(SecretProtection.Memory).ToArray();
        }

        public bool AutoSignIn { get; set; }

        public ClientSsoMode Mode { get; set; }

        public DateTime? RenewAt { get; set; }

        /// <summary>
        /// Kept out of the XML so the memory-protected bytes are never written; XmlToken is
        /// serialized in their place.
        /// </summary>
        [XmlIgnore]
        public byte[] Token
        {
            get => _token;
            set
            {
                _token = value;
                CalculateRenewAt();
            }
        }

        [XmlAttribute("token")]
        public string XmlToken
        {
            get
            {
                if (_token == null)
                {
                    return null;
                }

                // The temporary Secret is disposed after it has been re-protected for XML.
                using (var unprotected = Secret.FromByteArray(_token, SecretProtection.Memory))
                {
                    return unprotected.Unprotect().Protect(SecretProtection.Xml).ToXmlString();
                }
            }
            set
            {
                // Writes the field directly, so a deserialized token keeps the RenewAt read from
                // the file instead of recomputing it; a null or empty attribute leaves no token.
                if (!string.IsNullOrEmpty(value))
                {
                    _token = Secret.FromXmlString(value).Protect(SecretProtection.Memory).ToArray();
                }
                else
                {
                    _token = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null when the file is missing or when any exception is raised while reading or
        /// deserializing.
        /// </summary>
        internal static PersistentRefreshToken Load(string path)
        {
            lock (Lock)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        PersistentRefreshToken token = null;

                        using (var fs = File.OpenRead(path))
                        using (var iss = new SecretStream(fs, SecretStreamMode.Read, SecretProtection.Xml))
                        {
                            token = (PersistentRefreshToken)Serializer.Deserialize(iss);
                        }

                        return token;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each call wraps the current bytes in a new Secret; CalculateRenewAt uses this to parse
        /// the token.
        /// </summary>
        public Secret GetToken()
        {
            return Secret.FromByteArray(_token, SecretProtection.Memory);
        }

        internal void Save(string filename)
        {
            lock (Lock)
            {
                // Creates a missing parent directory; File.Create then replaces any existing file.
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }

                using (var fs = File.Create(filename))
                using (var oss = new SecretStream(fs, SecretStreamMode.Write, SecretProtection.Xml))
                {
                    Serializer.Serialize(oss, this);
                }
            }
        }

        /// <summary>
        /// Sets renewal at half the remaining lifetime, for example 3600 seconds left gives RenewAt
        /// = now + 1800 seconds; an already expired token gives a negative offset and a RenewAt in
        /// the past.
        /// </summary>
        internal void CalculateRenewAt()
        {
            // Determine utc time.
            var utcNow = DateTime.UtcNow;

            // Get token details.
            var token = TokenDetails.Parse(GetToken());

            // Determine expires
            RenewAt = utcNow.AddSeconds((token.ExpirationUtc - DateTime.UtcNow).TotalSeconds / 2);
        }

        #region Dispose Implementation

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Tidy up managed objects.
                if (_token != null)
                {
                    // Overwrites the token bytes when the object is disposed.
                    Secret.Zeroize(_token);
                }
            }
        }

        #endregion
    }
}
