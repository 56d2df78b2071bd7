/*
 * Holds the client's authentication-server connection settings. The static constructor builds the
 * single Current instance from registry values under the Obrabex\Switch key, falling back to
 * built-in defaults. Static properties carry per-process client identity, and the cookie and UI
 * culture follow live values until an override is set. Instance settings change only through
 * InitDefault and OverrideServer, which derive the display name, UI address and feed base from the
 * server name. The class also sets the process-wide CRL-check flag and offers a certificate
 * callback that checks the auth server's root certificate against registry thumbprints.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib
{
    [Serializable]
    public class AuthServerProfile
    {
        #region Overridable value

        /// <summary>
        /// When null, ClientUICulture reports the calling thread's CurrentUICulture on each read;
        /// setting it back to null restores that behaviour for every thread, since the field is
        /// static.
        /// </summary>
        private static System.Globalization.CultureInfo s_overrideCulture;
        /// <summary>
        /// When null, Cookie is taken from a freshly created ClientInfo on each read; the shown
        /// code keeps no cached copy.
        /// </summary>
        private static string s_overrideCookie;

        #endregion

        #region Static values

        /// <summary>
        /// In-memory copy of settings
        /// </summary>
        [XmlIgnore]
        public static AuthServerProfile Current
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by client
        /// </summary>
        [XmlIgnore]
        public static ClientType ClientType
        {
            get;
            set;
        }

        /// <summary>
        /// The current version of this lib (copied from the current execution assembly at startup)
        /// </summary>
        [XmlIgnore]
        public static Version ClientVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Additional client features, for support with legacy server
        /// </summary>
        [XmlIgnore]
        public static String ClientCapabilities
        {
            get;
            set;
        }

        /// <summary>
        /// The client identifier
        /// </summary>
        [XmlIgnore]
        public static string Cookie
        {
            get { return s_overrideCookie ?? ClientInfo.CreateCurrent().Cookie; }
            set { s_overrideCookie = value; }
        }

        /// <summary>
        /// Thread's UI language
        /// </summary>
        [XmlIgnore]
        public static System.Globalization.CultureInfo ClientUICulture
        {
            get { return s_overrideCulture ?? System.Globalization.CultureInfo.CurrentUICulture; }
            set { s_overrideCulture = value; }
        }

        #endregion

        #region Webservice Connection

        [XmlIgnore]
        public FipsMode FipsMode
        {
            get;
            private set;
        }

        [XmlIgnore]
        public String AuthenticationServer
        {
            get;
            private set;
        }

        [XmlIgnore]
        public String GatewayServer
        {
            get;
            private set;
        }

        [XmlIgnore]
        public String AuthenticationServerDisplayName
        {
            get;
            private set;
        }

        [XmlIgnore]
        public String AuthenticationServerUI
        {
            get;
            private set;
        }

        [XmlIgnore]
        public String UserAgent
        {
            get;
            private set;
        }

        /// <summary>
        /// Not exposed directly; it is set by InitDefault and OverrideServer and read only by
        /// GetFeedAddress, which appends the account-type query.
        /// </summary>
        string _rssFeedBase;

        [XmlIgnore]
        public string IdentityProviderHost
        {
            get;
            private set;
        }

        public bool IsADFSMode
        {
            // True when IdentityProviderHost is null or empty, which includes a registry value
            // that was all whitespace before trimming.
            get { return string.IsNullOrEmpty(IdentityProviderHost); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// On class load, set the current settings object, and the persisted values
        /// </summary>
        static AuthServerProfile()
        {
            // Runs before any registry read below, because those reads branch on CryptoFactory's
            // platform flags.
            Obrabex.Common.Crypto.CryptoFactory.InitializeFromRegistry();

            // The instance is fully initialised before it is published through Current.
            var asp = new AuthServerProfile();
            asp.InitDefault();
            Current = asp;

            ClientType = ClientType.CommandLine;
            ClientVersion = Assembly.GetExecutingAssembly().GetName().Version;
            // Writes the process-wide ServicePointManager flag, so it affects every HTTPS request
            // in the process, not just those made by this class.
            ResetCertificatePolicies();
        }

        /// <summary>
        /// Initialisation for client from registry values and defaults
        /// </summary>
        private void InitDefault()
        {
            const string DEFAULT_SERVER = "auth.vendor.example";

            string serverName = (getRegistryValue("Server", null) ?? DEFAULT_SERVER).ToString();
            AuthenticationServer = serverName;
            // Stays null when no GatewayAddress value exists; no default is derived from the
            // server name.
            GatewayServer = (string)(getRegistryValue("GatewayAddress", null) ?? null);
            AuthenticationServerDisplayName = (getRegistryValue("ServerDisplayName", null) ?? serverName).ToString();
            AuthenticationServerUI = (getRegistryValue("AdminUI", null) ?? "https://" + serverName + "/ui").ToString();
            this._rssFeedBase = (getRegistryValue("RssFeed", null) ?? "https://" + serverName + "/news.rss").ToString();
            // A missing FIPS value becomes 0 before the cast to the enum; a non-numeric string
            // value makes Convert.ToInt32 throw.
            this.FipsMode = (FipsMode)Convert.ToInt32(getRegistryValue("FIPS", null) ?? (object)0);
            // Only assigned when the value exists, so a later InitDefault call keeps any earlier
            // IdentityProviderHost when the value is absent.
            object o = getRegistryValue("IdentityProviderHost", null);
            if (o != null)
                IdentityProviderHost = o.ToString().Trim();

            o = getRegistryValue("UserAgent", null);
            if (o != null)
                UserAgent = o.ToString();
            else
                UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Obrabex Client)";
        }

        #endregion

        #region Overridable static methods

        public static void ResetCertificatePolicies()
        {
            ServicePointManager.CheckCertificateRevocationList = getCheckCrl();
        }

        /// <summary>
        /// Returns true outright off Windows, so the config file is consulted only on Windows.
        /// </summary>
        static bool getCheckCrl()
        {
            if (!Obrabex.Common.Crypto.CryptoFactory.IsWindows)
                return true;

            bool b = true;
            if (Obrabex.Common.Crypto.CryptoFactory.IsWindows)
            {
                // Mono and 32-bit processes read the key directly; a 64-bit process reads the
                // 32-bit view under Wow6432Node. The key here is Obrabex itself, not its Switch
                // subkey.
                string hive = (Obrabex.Common.Crypto.CryptoFactory.IsMono || (IntPtr.Size == 4)
                    ? "HKEY_LOCAL_MACHINE\\Software"
                    : "HKEY_LOCAL_MACHINE\\Software\\Wow6432Node") + "\\Obrabex";
                // A missing key yields null, which becomes 1. Negative values leave checking on;
                // for example, -1 keeps true, 0 gives false and 5 gives true.
                int n = (int?)Microsoft.Win32.Registry.GetValue(hive, "CheckRevocation", 1) ?? 1;
                if (n >= 0) b = n > 0;
            }
            // Any failure reading the config section is swallowed, so the registry result stands.
            try
            {
                System.Net.Configuration.SettingsSection section
                    = System.Configuration.ConfigurationManager.GetSection("system.net/settings") as System.Net.Configuration.SettingsSection;
                if (section != null)
                {
                    // Any explicit setting of checkCertificateRevocationList in the config file
                    // supplies the returned value and overrides the registry choice.
                    if (section.ServicePointManager.ElementInformation.Properties["checkCertificateRevocationList"].ValueOrigin
                        != System.Configuration.PropertyValueOrigin.Default)
                        b = section.ServicePointManager.CheckCertificateRevocationList;
                }
            }
            catch { }
            return b;
        }

        public static string[] RootThumbprints
        {
            get
            {
                // The registry is re-read on every access. A multi-string value is used as is;
                // otherwise the text is split on semicolons or commas with empties dropped, so
                // "AB12;;CD34," gives two entries.
                object o = getRegistryValue("RootThumbprints", null) ?? "";
                string[] s;
                if (o is string[])
                    s = (string[])o;
                else
                    s = o.ToString().Trim().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                return s;
            }
        }

        /// <summary>
        /// With no thumbprints configured, the standard validation result is returned. For the auth
        /// server's host, the certificate must pass standard validation and its chain root must
        /// also match a listed thumbprint.
        /// </summary>
        public static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            string[] thumbprints = RootThumbprints;

            if (thumbprints.Length == 0)
                return sslPolicyErrors == SslPolicyErrors.None;

            // check the hostname we're using matches the hostname anticipated; otherwise we default to none-strict policy
            Uri uri = null;
            // Senders that are not HttpWebRequest leave uri null, which skips the host check, so
            // the thumbprint check applies to them.
            HttpWebRequest req = sender as HttpWebRequest;
            if (req != null)
                uri = req.RequestUri;

            // Drops any path after the host; for example, "auth.example/sub" compares as
            // "auth.example".
            string authHostName = Current.AuthenticationServer.Split('/')[0];
            if (uri != null && !authHostName.Equals(uri.Host, StringComparison.OrdinalIgnoreCase))
                return sslPolicyErrors == SslPolicyErrors.None;

            if (sslPolicyErrors != SslPolicyErrors.None
                || chain.ChainElements.Count == 0)
                return false;

            // X509Chain orders elements from leaf to root, so the last element is the root;
            // matching ignores case.
            string thumb = chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint;
            foreach (string x in thumbprints)
            {
                if (x.Equals(thumb, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }


        private static object getRegistryValue(string valueName, object def)
        {
            // Mono keeps the registry in its own file store, so the settings are read there too.
            if (!Obrabex.Common.Crypto.CryptoFactory.IsWindows && !Obrabex.Common.Crypto.CryptoFactory.IsMono)
                return def;
            // Settings live in the Switch subkey, unlike the CheckRevocation value read by
            // getCheckCrl.
            string hive = (Obrabex.Common.Crypto.CryptoFactory.IsMono || (IntPtr.Size == 4)
                ? "HKEY_LOCAL_MACHINE\\Software"
                : "HKEY_LOCAL_MACHINE\\Software\\Wow6432Node") + "\\Obrabex\\Switch";
            // Registry.GetValue returns def when the value is missing and null when the key itself
            // is missing.
            return Microsoft.Win32.Registry.GetValue(hive, valueName, def);
        }

        #endregion

        #region Methods
        public string GetFeedAddress(BillingLevel billingLevel)
        {
            string res = this._rssFeedBase;
            if (string.IsNullOrEmpty(res))
                return null;

            switch (billingLevel)
            {
                case BillingLevel.Trial:
                    return res + "?acctype=trial";
                case BillingLevel.PayAsYouGo:
                    return res + "?acctype=payg";
                case BillingLevel.Subscription:
                    return res + "?acctype=subscr";
                default:
                    return res;
            }
        }

        public void OverrideServer(string server)
        {
            this.OverrideServer(server, null);
        }

        public void OverrideServer(string server, string ui)
        {
            // An empty server reloads all registry defaults. Otherwise only the server, display
            // name, UI and feed base change, and gateway, FIPS mode, user agent and identity
            // provider keep their values.
            if (String.IsNullOrEmpty(server))
            {
                this.InitDefault();
            }
            else
            {
                AuthenticationServer = server;
                AuthenticationServerDisplayName = server;
                AuthenticationServerUI = "https://" + server + "/ui";
                this._rssFeedBase = "https://" + server + "/news.rss";
            }
            if (!String.IsNullOrEmpty(ui))
            {
                if (ui.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    AuthenticationServerUI = ui;
                }
                else
                {
                    AuthenticationServerUI = "https://" + ui + "/ui";
                }
            }
        }
        #endregion

        #region Object Overrides

        public override string ToString()
        {
            // Shows only the server name, which may include a path.
            return String.Format("{0}", this.AuthenticationServer);
        }

        #endregion
    }


}
