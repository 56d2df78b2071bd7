/*
 * Decodes an encrypted, hash-checked ticket into user and organization properties. Each
 * constructor takes hex or bytes, plus either a keyring's default key or a given key, and ends in
 * init. init decrypts with AES, checks a trailing SHA-1 digest, the nonce and the issue time, then
 * splits the text into pipe-separated positional fields, the later ones optional. The last
 * optional field is a compressed XML blob with features, settings, wildcards and proxy lists. The
 * user key is also kept as raw bytes so binary deserialization can rebuild it, and the token's
 * embedded expiry drives NeedsRenewal.
 */
using Obrabex.Common.Crypto;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

//Web Ticket
namespace Obrabex.Sdx.ClientServer.CommonData
{
    [Serializable]
    public class WebTicket
    {
        /// <summary>
        /// _secret is skipped by binary serialization; _secretData carries the key bytes so
        /// OnDeserializedMethod can rebuild it.
        /// </summary>
        [NonSerialized]
        private Secret _secret = null;
        private byte[] _secretData = null;

        //output parameters

        [XmlIgnore]
        public Guid UserId { get; protected set; }

        [XmlIgnore]
        public string SwitchId { get; protected set; }

        public string UserPrincipalName { get { return SwitchId; } }

        [XmlIgnore]
        public string DisplayName { get; protected set; }

        [XmlIgnore]
        public string Email { get; protected set; }

        [XmlIgnore]
        public Guid? OrganizationId { get; protected set; }

        [XmlIgnore]
        public string OrganizationName { get; protected set; }

        [XmlIgnore]
        public string SupportContact { get; protected set; }

        [XmlIgnore]
        public string Roles { get; protected set; }

        [XmlIgnore]
        public DateTime? Time { get; protected set; }

        [XmlIgnore]
        public TimeSpan? TimeZoneOffSet { get; protected set; }

        [XmlIgnore]
        public string Token { get; protected set; }

        [XmlIgnore]
        public string DistinguishedName { get; protected set; }

        [XmlIgnore]
        public Secret UserKey
        {
            get
            {
                return _secret;
            }
            // Null clears both fields. Otherwise the previous secret is disposed, a copy of the
            // value is stored, and its unprotected bytes go into _secretData for serialization.
            protected set
            {
                if (value == null)
                {
                    _secret = null;
                    _secretData = null;
                    return;
                }

                if (_secret != null)
                    _secret.Dispose();

                _secret = value.Copy();
                _secretData = _secret.Unprotect().ToArray();
            }
        }

        [XmlIgnore]
        public string Nonce { get; protected set; }

        [XmlIgnore]
        public NameValueCollection Configuration { get; protected set; }

        [XmlIgnore]
        public string Features { get; protected set; }

        [XmlIgnore]
        public string[] Wildcards { get; protected set; }

        [XmlIgnore]
        public string CustomerId { get; protected set; }

        [XmlIgnore]
        public string OrganizationCode { get; protected set; }

        [XmlIgnore]
        public string Country { get; protected set; }

        [XmlIgnore]
        public string FirstName { get; protected set; }

        [XmlIgnore]
        public string LastName { get; protected set; }

        [XmlIgnore]
        public string MiddleName { get; protected set; }

        [XmlIgnore]
        public WebTicketProxyInfo[] Proxies { get; protected set; }

        [XmlIgnore]
        public WebTicketProxyOfInfo[] CanBeProxyOf { get; protected set; }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (_secretData != null)
                _secret = Secret.FromByteArray(_secretData);
        }

        /// <summary>
        /// True when set explicitly, or when the token has no readable expiry or expires within
        /// five minutes. Setting false cannot override the token check.
        /// </summary>
        public bool NeedsRenewal
        {
            get { return _needsRenew || IsTokenNeedsRenewal(Token); }
            set { _needsRenew = value; }
        }

        /// <summary>
        /// The token is colon-separated. Its third part is read as a hexadecimal Int64 of Windows
        /// file time in UTC. Fewer than three parts, or a part that fails to parse, gives null.
        /// </summary>
        public static DateTime? GetTokenExpiration(string token)
        {
            if (token == null)
                return null;

            var tokenParts = token.Split(':');
            if (tokenParts.Length < 3)
                return null;

            try
            {
                return DateTime.FromFileTimeUtc(Convert.ToInt64(tokenParts[2], 16));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A token without a readable expiry always needs renewal, so a null Token makes
        /// NeedsRenewal true.
        /// </summary>
        public static bool IsTokenNeedsRenewal(string token)
        {
            var t = GetTokenExpiration(token);

            if (!t.HasValue)
                return true;

            try
            {
                return t.Value - DateTime.UtcNow < TimeSpan.FromMinutes(5);
            }
            catch
            {
                return false;
            }
        }

        protected WebTicket()
        {
        }

        public WebTicket(IKeyring keyring, string expectedNonce, string encTicket)
            : this(keyring, expectedNonce, fromHex(encTicket))
        {
        }

        /// <summary>
        /// A copy of the default key is used and disposed as soon as init returns.
        /// </summary>
        public WebTicket(IKeyring keyring, string expectedNonce, byte[] encTicket)
        {
            using (Secret key = keyring.GetKeyCopy(keyring.DefaultKeyId))
                init(key, expectedNonce, encTicket);
        }

        public WebTicket(Secret ticketKey, string expectedNonce, string encTicket)
            : this(ticketKey, expectedNonce, fromHex(encTicket))
        {
        }

        public WebTicket(Secret ticketKey, string expectedNonce, byte[] encTicket)
        {
            init(ticketKey, expectedNonce, encTicket);
        }

        /// <summary>
        /// The first 16 bytes are the AES IV and the rest is PKCS7-padded ciphertext. A ticket
        /// shorter than 16 bytes throws at this allocation, outside the try, so that exception is
        /// not wrapped.
        /// </summary>
        private void init(Secret ticketKey, string expectedNonce, byte[] encTicket)
        {
            byte[] iv = new byte[16];
            byte[] trail = new byte[encTicket.Length - 16];

            Array.Copy(encTicket, iv, 16);
            Array.Copy(encTicket, 16, trail, 0, trail.Length);

            try
            {

                byte[] content;

                using (Secret usableKey = ticketKey.Copy().Unprotect())
                {

                    // The key is copied out as a plain array for the AES API and zeroized in
                    // finally, whether decryption succeeds or throws.
                    byte[] usableKeyArrayCopy = null;
                    try
                    {
                        usableKeyArrayCopy = usableKey.ToArray();

                        using (var aes = CryptoFactory.CreateAES())
                        {
                            aes.Padding = PaddingMode.PKCS7;
                            using (var decryptor = aes.CreateDecryptor(usableKeyArrayCopy, iv))
                                content = decryptor.TransformFinalBlock(trail, 0, trail.Length);
                        }
                    }
                    finally
                    {
                        if (usableKeyArrayCopy != null)
                            Secret.Zeroize(usableKeyArrayCopy);
                    }
                }

                // The plaintext ends with a 20-byte SHA-1 digest of the bytes before it; a
                // mismatch rejects the ticket.
                byte[] data = new byte[content.Length - 20];
                byte[] hash = new byte[20];
                Array.Copy(content, data, data.Length);
                Array.Copy(content, data.Length, hash, 0, hash.Length);

                using (var sha = CryptoFactory.CreateSHA1())
                    if (!CryptoUtil.AreEqual(sha.ComputeHash(data), hash))
                        throw new ApplicationException("Invalid hash");

                // Fields 0 to 10 are read without a length check, so a ticket with fewer than
                // eleven fields throws and is reported as corrupted.
                var fields = Encoding.UTF8.GetString(data).Split('|');

                // Optional stuff can be added to the END of the ticket

                if (fields[0] != expectedNonce && !String.IsNullOrEmpty(expectedNonce))
                    throw new ApplicationException("Nonce in the ticket (" + fields[0] + ") is not expected");

                // With a null or empty expectedNonce any nonce is accepted and just recorded here.
                Nonce = fields[0];

                UserId = new Guid(fields[4]);
                SwitchId = (fields[2]);
                DisplayName = fields[3];
                Email = fields[7];
                // An empty org id gives null instead of failing in the Guid constructor.
                OrganizationId = !String.IsNullOrEmpty(fields[6]) ? new Guid(fields[6]) : (Guid?)null;
                OrganizationName = fields[5];
                SupportContact = fields[8];
                Roles = fields[9];
                Token = fields[10];

                // back-compat: translate "empty" token to nulls. We cannot have empty value in DB.
                if (String.IsNullOrEmpty(Token))
                    Token = null;

                DateTime time;
                // The time is read as UTC and, if it parses, must lie within 24 hours of now in
                // either direction. If it does not parse, Time stays null and no age check is
                // made.
                if (DateTime.TryParse(fields[1], null, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
                {
                    Time = time;
                    if (Math.Abs((time - DateTime.UtcNow).TotalHours) > 24)
                        throw new InvalidOperationException("Unexpected ticket time: " + time.ToString("o"));
                }

                int timezoneOffsetMin;
                // Fields from index 11 on are optional. A non-numeric offset leaves TimeZoneOffSet
                // null.
                if (fields.Length > TZ_offset_M)
                    if (Int32.TryParse(fields[TZ_offset_M], out timezoneOffsetMin))
                        TimeZoneOffSet = TimeSpan.FromMinutes(timezoneOffsetMin);

                if (fields.Length > User_DN)
                    DistinguishedName = fields[User_DN];

                if (fields.Length > User_Key)
                {
                    // The key is hex in the ticket. Its bytes are kept for serialization, and
                    // Protect is called on the Secret built from them.
                    _secretData = fromHex(fields[User_Key]);
                    _secret = Secret.FromByteArray(_secretData);
                    _secret.Protect();
                }

                // Base64 text holding a raw Deflate stream of XML. Configuration is created once
                // the blob is present, even if the document has no root.
                if (fields.Length > User_Config && !String.IsNullOrEmpty(fields[User_Config]))
                {
                    using (DeflateStream s = new DeflateStream(new MemoryStream(Convert.FromBase64String(fields[User_Config]), false), CompressionMode.Decompress))
                    {
                        Configuration = new NameValueCollection();

                        XElement root = XDocument.Load(s).Root;
                        if (root != null)
                        {
                            Features = root.Element("features")?.Value;

                            XElement config = root.Element("config");
                            if (config != null)
                                foreach (var e in config.Elements("v"))
                                {
                                    // A repeated name overwrites the earlier value.
                                    Configuration[(string)e.Attribute("name")] = e.Value;
                                }

                            XElement wcEl = root.Element("wildcards");
                            if (wcEl != null)
                                Wildcards = wcEl.Elements("w").Select(x => x.Value).ToArray();

                            XElement pfEl = root.Element("proxyOf");
                            // Each p element's text is the principal name. Its attributes give
                            // display name, organization id, a group-mailbox flag that defaults to
                            // false, and email.
                            if (pfEl != null)
                                CanBeProxyOf = pfEl.Elements("p").Select(x => new WebTicketProxyOfInfo { UserPrincipalName = x.Value, DisplayName = (String)x.Attribute("d"), OrganizationId = (Guid?)x.Attribute("oid"), IsGroupMailbox = ((bool?)x.Attribute("group")).GetValueOrDefault(), Email = (String)x.Attribute("e") }).ToArray();

                            XElement prEl = root.Element("access");
                            // Under access, each p element's text is a filter and its d attribute
                            // a display name.
                            if (prEl != null)
                                Proxies = prEl.Elements("p").Select(x => new WebTicketProxyInfo { Filter = x.Value, DisplayName = (String)x.Attribute("d") }).ToArray();

                            XElement ecomEl = root.Element("ecom");
                            if (ecomEl != null)
                            {
                                CustomerId = ecomEl.Element("customerId")?.Value;
                                OrganizationCode = ecomEl.Element("orgCode")?.Value;
                                Country = ecomEl.Element("country")?.Value;
                                FirstName = ecomEl.Element("fn")?.Value;
                                LastName = ecomEl.Element("ln")?.Value;
                                MiddleName = ecomEl.Element("mn")?.Value;
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure inside the try, including a nonce mismatch, a bad hash or an
                // out-of-range time, surfaces as this exception with the cause as its inner
                // exception.
                throw new InvalidOperationException("Ticket is corrupted.", e);
            }
        }

        // 1. Nonce; 2. DateTime; 3. UserName; 4. FullName; 5. UserId; 6. OrgName; 7. OrgId; 8. Email;
        // 9. SupportContact
        // 10. Roles (comma means, def Recipient)
        // 11. Token (string)
        // 12. Timezone offset (min);
        // 13. User DN (string) - Obrabex Mobile
        // 14. User Key (array) - Obrabex Mobile
        // 15. Org configuration blob (features + config vars + wildcards)
        const int TZ_offset_M = 11;
        /// <summary>
        /// These indexes are zero-based while the list above counts from one, so TZ_offset_M = 11
        /// is item 12, the timezone offset.
        /// </summary>
        const int User_DN = 12;
        const int User_Key = 13;
        const int User_Config = 14;

        /// <summary>
        /// Set only through NeedsRenewal's setter.
        /// </summary>
        private bool _needsRenew;

        private static byte[] fromHex(string param)
        {
            return CryptoUtil.FromHex(param);
        }
    }
}
