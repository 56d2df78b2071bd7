/*
 * Obtains security tokens for a server and a trust endpoint and caches them. The abstract base
 * validates and stores the connection settings and builds endpoint URLs from them, while
 * subclasses make the actual token request in GetTokenCore. GetToken hashes the server, the
 * endpoint, the username and the password into a key, and looks that key up in a cache shared by
 * the whole process. It calls GetTokenCore only when the key is missing or its token needs
 * renewal. On Windows, a registry switch can turn off storing new tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Microsoft.Win32;

namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange {
    internal abstract class ObrabexTokenProvider : IObrabexTokenProvider {
        private readonly string _esiServer;
        private readonly Secret _password;
        private readonly string _username;
        private readonly string _wsTrustUri;

        protected abstract string GetTokenCore();

        protected ObrabexTokenProvider(string esiServer, string wsTrustUri, string username, Secret password) {
            if (esiServer == null) {
                throw new ArgumentNullException("esiServer");
            }

            if (wsTrustUri == null) {
                throw new ArgumentNullException("wsTrustUri");
            }

            _esiServer = esiServer;
            _wsTrustUri = wsTrustUri;
            _username = username ?? (Environment.UserDomainName + "\\" + Environment.UserName);
            if (password != null) {
                _password = password.Copy();
            }
        }

        protected ObrabexTokenProvider(string esiServer, string wsTrustUri)
            : this(esiServer, wsTrustUri, null, null) {}

        /// <summary>
        /// An absolute, well-formed value is used unchanged. Any other value is taken as a bare
        /// host name that replaces only the host of the fixed template, keeping its scheme and
        /// path: for example, sso01 gives the template with host sso01.
        /// </summary>
        protected string UsernameAuthUrl => Uri.IsWellFormedUriString(_wsTrustUri, UriKind.Absolute)
                ? _wsTrustUri
                : new UriBuilder("https://adfs.local/adfs/services/trust/13/usernamemixed") { Host = _wsTrustUri }.ToString();

        /// <summary>
        /// Same rule as UsernameAuthUrl, with the Kerberos template path.
        /// </summary>
        protected string KerberosAuthUrl => Uri.IsWellFormedUriString(_wsTrustUri, UriKind.Absolute)
                ? _wsTrustUri
                : new UriBuilder("https://adfs.local/adfs/services/trust/13/kerberosmixed") { Host = _wsTrustUri }.ToString();

        /// <summary>
        /// The server value is always put in as a host, never used as a whole URL.
        /// </summary>
        protected string TokenExchangeUrl => new UriBuilder("https://adfs.local/cp/tokenxhg.svc") { Host = _esiServer }.ToString();

        protected string EsiUri => new UriBuilder("https://adfs.local/ui/") { Host = _esiServer }.ToString();

        protected string Username => _username;

        protected Secret Password => _password;

        public string GetToken(TokenRequest request) {
            CSLibCustomProxy.FixDefaultProxy();

            // Server, trust endpoint, username and password together form the key, so two accounts on one server never
            // share a token.
            var key = GetIdentityKey();
            var token = TokenCache.GetToken(key);
            // The cache lock is not held across GetTokenCore, so concurrent callers with the same
            // key may each request a token, and the later SetToken overwrites the earlier one.
            if (token == null) {
                token = GetTokenCore();
                TokenCache.SetToken(key, token);
            }

            return token;
        }

        private static class TokenCache {
            /// <summary>
            /// Static, so cached tokens are shared by every provider in the process, keyed by the
            /// hex hash from GetIdentityKey.
            /// </summary>
            private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();

            public static string GetToken(string key) {
                lock (Tokens) {
                    string token;
                    if (Tokens.TryGetValue(key, out token)) {
                        // validate token before accepting it
                        if (WebTicket.IsTokenNeedsRenewal(token)) {
                            Tokens.Remove(key);
                            token = null;
                        }
                    }

                    return token;
                }
           }

            public static void SetToken(string key, string token) {
                lock (Tokens) {
                    // A missing value gives null and defaults to true. A stored DWORD 0 or the
                    // string False turns caching off, but tokens already cached are still returned
                    // until they need renewal.
                    if (Convert.ToBoolean(getRegistryValue("UseTokenCache", null) ?? true)) {
                        Tokens[key] = token;
                    }
                }
            }
        }

        private string GetIdentityKey() {
            using (HashAlgorithm sha = new SHA256CryptoServiceProvider()) {
                using (var ms = new MemoryStream()) {
                    using (var bw = new BinaryWriter(ms)) {
                        // Write(string) adds a length prefix to the first two fields. The username
                        // and the password go in as raw bytes, and any non-ASCII username
                        // characters become question marks.
                        bw.Write(_esiServer);
                        bw.Write(_wsTrustUri);
                        bw.Write(Encoding.ASCII.GetBytes(Username));
                        if (Password != null) {
                            bw.Write(Password.ToArray());
                        }

                        return CryptoUtil.ToHex(sha.ComputeHash(ms.ToArray()));
                    }
                }
            }
        }

        private static object getRegistryValue(string valueName, object def) {
            // Linux does not have registry!
            if (!CryptoFactory.IsWindows) {
                return def;
            }

            // 32-bit processes and Mono read Software directly. 64-bit processes read the
            // Wow6432Node key, which a 32-bit process sees as Software.
            var mode = CryptoFactory.IsMono || IntPtr.Size == 4 ? "HKEY_LOCAL_MACHINE\\Software" : "HKEY_LOCAL_MACHINE\\Software\\Wow6432Node";
            const string subKey = @"\Obrabex\Switch";

            return Registry.GetValue(mode + subKey, valueName, def);
        }
    }
}
