/*
 * One stored credential, made of a user name, a password Secret, a domain, accepted authentication
 * types and usages, and a server URI or regex. It decides for itself whether it applies to a
 * request. GetSdxCredential does the matching, and the two System.Net GetCredential overloads
 * parse the auth-type name and convert a match into a NetworkCredential. In memory the password is
 * held DPAPI-protected, and XML serialisation goes through xml_Password.
 */
using Obrabex.Common.Crypto;
using System;
using System.Linq;
using System.Management.Instrumentation;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    [Serializable]
    [XmlType(Namespace = Constants.Namespace.UrlPolicy)]
    public class SdxNetworkCredential : ISdxNetworkCredentials, System.Net.ICredentials, System.Net.ICredentialsByHost
    {
        #region Private data

        /// <summary>
        /// Holds the password wrapped with DPAPI local-machine protection. It is null when no
        /// password is set.
        /// </summary>
        SecretSerializerProtected _secretSerializerProtected;

        #endregion

        [XmlElement("Username")]
        public string UserName { get; set; }

        [XmlIgnore]
        public Secret Password { 
            get => _secretSerializerProtected?.Secret;
            // Each assignment wraps the value in DPAPI local-machine protection, and assigning
            // null clears the password.
            set => _secretSerializerProtected = value == null ? null : new SecretSerializerProtected(value, SecretProtection.DPAPI_LocalMachine);
        }

        [XmlElement("Domain")]
        public string Domain { get; set; }

        [XmlElement("AuthType")]
        public SdxAuthenticationType AuthenticationType { get; set; }

        [XmlElement("Usages")]
        public SdxCredentialsUsages Usages { get; set; }

        [XmlElement("Server")]
        public string ServerOrRegex { get; set; }

        public bool ShouldPromptForCredentials
        {
            get
            {
                return AuthenticationType.HasFlag(SdxAuthenticationType.Prompt);
            }
        }

        public bool UseDefaultCredentials
        {
            get
            {
                // Only applies when the credential allows Windows default credentials and carries
                // no user name.
                return AuthenticationType.HasFlag(SdxAuthenticationType.WindowsDefault) && string.IsNullOrEmpty(UserName);
            }
        }

        /// <summary>
        /// Extract the password into an insecure string.
        /// </summary>
        /// <returns></returns>
        public string GetPasswordInsecure()
        {
            // Returns null when no password is set. Otherwise a copy is unprotected and disposed,
            // so the stored Secret is not altered.
            if (Password == null)
                return null;

            using (var copy = Password.Copy().Unprotect())
            {
                return copy.ToUnprotectedString();
            }
        }

        /// <summary>
        /// XML serialisation uses SecretProtection.None instead of the DPAPI form held in memory.
        /// When reading, a missing or zero-length secret leaves Password null, and any other secret
        /// is copied.
        /// </summary>
        [XmlElement("password", typeof(SecretSerializerXmlString))]
        public SecretSerializerXmlString xml_Password 
        {
            get => new SecretSerializerXmlString(Password, SecretProtection.None);
            set => Password = value == null || value.Secret == null || value.Secret.Length == 0 ? null : value.Secret.Copy();
        }

        public string DisplayUserAs
        {
            get
            {
                if (!string.IsNullOrEmpty(Domain))
                    return string.Format(@"{0}\{1}", Domain, UserName ?? "user");
                else
                    return UserName ?? string.Empty;
            }
        }

        public SdxNetworkCredential DeepCopy()
        {
            // The password is copied as a new Secret, so the two credentials do not share it.
            return new SdxNetworkCredential
            {
                AuthenticationType = AuthenticationType,
                Domain = Domain,
                Password = Password?.Copy(),
                ServerOrRegex = ServerOrRegex,
                Usages = Usages,
                UserName = UserName
            };
        }

        /// <summary>
        /// Accepts only if every requested auth-type flag and usage flag is among those stored,
        /// where a stored Any skips that check. It then matches the server: a null server matches
        /// everything, a value starting with "^" is used as a regex, and anything else is compared
        /// as a URI.
        /// </summary>
        public SdxNetworkCredential GetSdxCredential(
           Uri uriObje,
           SdxAuthenticationType authenticationType,
           SdxCredentialsUsages usage)
        {
            if (AuthenticationType != SdxAuthenticationType.Any)
            {
                // For example, if the stored flags cover A and B, a request for A passes and a
                // request for A plus C fails, because C is missing from the stored flags.
                if ((authenticationType & AuthenticationType) != authenticationType)
                    return null;
            }

            if (Usages != SdxCredentialsUsages.Any)
            {
                if ((usage & Usages) != usage)
                    return null;
            }

            if (ServerOrRegex == null)
                return this;

            if (ServerOrRegex.StartsWith("^"))
            {
                // Assume a server regex
                if (!Regex.IsMatch(uriObje.ToString(), ServerOrRegex))
                    return null;

                return this;
            }

            var registeredServer = new Uri(ServerOrRegex);
            var deDupedServer = new Uri(uriObje.ToString());

            // Schemes that start with "ftp" are reduced to "ftp" on both sides, so an ftp variant
            // and plain ftp compare equal.
            if (registeredServer.Scheme.StartsWith("ftp", StringComparison.OrdinalIgnoreCase) && registeredServer.Scheme != "ftp")
                registeredServer = new UriBuilder(registeredServer) { Scheme = "ftp" }.Uri;

            if (deDupedServer.Scheme.StartsWith("ftp", StringComparison.OrdinalIgnoreCase) && deDupedServer.Scheme != "ftp")
                deDupedServer = new UriBuilder(deDupedServer) { Scheme = "ftp" }.Uri;

            if (registeredServer.Equals(deDupedServer))
                return this;

            if (string.IsNullOrEmpty(registeredServer.PathAndQuery))
            {
                var registeredClean = new UriBuilder(registeredServer);

                registeredClean.Path = null;
                registeredClean.Query = null;

                if (registeredServer.Equals(deDupedServer))
                    return this;
            }

            string uriStr = deDupedServer.GetLeftPart(UriPartial.Path);
            string regStr = registeredServer.GetLeftPart(UriPartial.Path);

            if (uriStr.StartsWith(regStr))
                return this;

            return null;
        }

        /// <summary>
        /// Matches the name against the enum members without regard to case. An unknown name gives
        /// null, which makes both GetCredential overloads return null.
        /// </summary>
        private SdxAuthenticationType? convertAuthType(string authType)
        {
            foreach (var name in Enum.GetNames(typeof(SdxAuthenticationType)))
            {
                if (string.Compare(name, authType, StringComparison.OrdinalIgnoreCase) == 0)
                    return (SdxAuthenticationType)Enum.Parse(typeof(SdxAuthenticationType), authType, true);
            }
            return null;
        }

        public System.Net.NetworkCredential GetCredential(Uri uri, string authType)
        {
            var authTypeObj = convertAuthType(authType);

            if (authTypeObj != null)
            {
                // System.Net callers supply no usage, so SdxCredentialsUsages.None is passed. The
                // password is copied out as a plain string.
                var cred = GetSdxCredential(uri, authTypeObj.Value, SdxCredentialsUsages.None);
                if (cred != null)
                    return new System.Net.NetworkCredential(cred.UserName, cred.GetPasswordInsecure(), cred.Domain);
            }
            
            return null;
        }

        public System.Net.NetworkCredential GetCredential(string host, int port, string authenticationType)
        {
            var authTypeObj = convertAuthType(authenticationType);

            if (authTypeObj != null)
            {
                // The host and port are turned into an http URI, so matching a registered server
                // URI depends on that scheme and port.
                var uriObj = new Uri("http://" + host + ":" + port);
                var cred = GetSdxCredential(uriObj, authTypeObj.Value, SdxCredentialsUsages.None);
                if (cred != null)
                    return new System.Net.NetworkCredential(cred.UserName, cred.GetPasswordInsecure(), cred.Domain);
            }

            return null;
        }

        public override string ToString()
        {
            // The password is never printed, only "****" or "<null>".
            return $"SdxNetworkCredential(UserName={UserName ?? "<null>"}, Password={(Secret.IsNullOrEmpty(Password) ? "<null>" : "****")}, Domain={Domain ?? "<null>"}, AuthType={AuthenticationType}, Usage={Usages}, Server={ServerOrRegex})";
        }
    }
}
