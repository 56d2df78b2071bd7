/*
 * Parses a colon-separated token string into read-only fields and answers questions about it: its
 * type, its validity by time and by service, and the parts of its federation authority. A Secret
 * token is copied and unprotected, and its text is zeroized afterwards; both TryParse overloads
 * then share the string parser. Parse wraps each TryParse and throws when parsing fails.
 */
using Obrabex.Common.Crypto;
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Simple DTO for inspecting details of a token.
    /// </summary>
    public class TokenDetails
    {
        /// <summary>
        /// The service the token was issued for; IsValid(serviceId) compares it exactly and with
        /// case.
        /// </summary>
        private string _details;
        private string _username;
        private string _tokenType;
        private string _authority;
        private string _ipAddress;
        private DateTime _issueUtc;
        private DateTime _expirationUtc;

        public string Details => _details;

        public string Username => _username;

        public string TokenType => _tokenType;

        public string Authority => _authority;
        /// <summary>
        /// The authority is comma-separated. For "a,b,c,d" the issuing server is a; for a
        /// federation proxy token the trust network is b and the remote server is d.
        /// </summary>
        public string IssuingServer => _authority?.Split(',').FirstOrDefault();

        public string TrustNetworkId => this.IsFederated ? _authority?.Split(',').Skip(1).FirstOrDefault() : null;
        public string RemoteServer => this.IsFederated ? _authority?.Split(',').Skip(3).FirstOrDefault() : null;

        public string IpAddress => _ipAddress;

        public DateTime IssueUtc => _issueUtc;

        public DateTime ExpirationUtc => _expirationUtc;

        /// <summary>
        /// Only these four types can compose. Refresh, None, ServiceAuth, FederationProxy,
        /// Restricted and SsoDirect tokens cannot.
        /// </summary>
        public bool CanCompose =>
            this.TokenType == TokenTypes.WebReader || 
            this.TokenType == TokenTypes.Full ||
            this.TokenType == TokenTypes.ViaSSO || 
            this.TokenType == TokenTypes.ViaRefresh;

        public bool IsFederated => this.TokenType == TokenTypes.FederationProxy;
        public bool IsAnonymous => this._username == "anonymous@user";

        public bool IsNone => this.TokenType == TokenTypes.None;
        public bool IsService => this.TokenType == TokenTypes.ServiceAuth;
        public bool HasDetails => !string.IsNullOrEmpty(this._details);

        /// <summary>
        /// An anonymous token or a service mismatch fails before any time check.
        /// </summary>
        public bool IsValid(string serviceId)
        {
            if (IsAnonymous)
                return false;

            if (this._details != serviceId)
                return false;

            return IsValid();
        }

        /// <summary>
        /// A token expiring exactly now still passes. A Full token issued 25 hours ago fails; a
        /// Refresh token issued 3 days ago passes if it has not expired.
        /// </summary>
        public bool IsValid()
        {
            DateTime now = DateTime.UtcNow;
            if (this.ExpirationUtc < now)
                return false;

            // No tokens should be any older than one day, except Refresh tokens
            // When the client extends the token lifetime after resume from sleep,
            // old tokens can be issued by the client to the server.
            if (this.IssueUtc < now.AddDays(-1) && this.TokenType != TokenTypes.Refresh)
                return false;

            return true;
        }      

        /// <summary>
        /// A null Secret gives false. The token string is zeroized in the finally block, even when
        /// parsing throws.
        /// </summary>
        public static bool TryParse( Secret token, out TokenDetails tokenDetails)
        {
            string tokenString = null;
            if ( token == null)
            {
                tokenDetails = null;
                return false;
            }
            try
            {
                using (Secret unprotectedToken = token.Copy().Unprotect())
                {
                    tokenString = unprotectedToken.ToUnprotectedString();
                    return TryParse(tokenString, out tokenDetails);
                }
            }
            finally
            {
                Secret.Zeroize( tokenString );
            }
        }

        /// <summary>
        /// Expects "$token:user:expiryHex:type/authority:ip:issueHex:details". Fields after the
        /// seventh are ignored, so no field can contain ':'. "FederationProxy/a,b,c,d" splits at
        /// the first '/' only; a type with no '/' leaves the authority null.
        /// </summary>
        public static bool TryParse(string tokenString, out TokenDetails token)
        {
            token = null;

            if (tokenString == null)
                return false;

            var pieces = tokenString.Split(':');
            if (pieces.Length < 7 || 
                pieces[0] != "$token" )
                return false;

            long tokenExpiration, tokenIssue;
            if (!long.TryParse(pieces[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tokenExpiration) ||
                !long.TryParse(pieces[5], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tokenIssue))
                return false;

            var authProvider = pieces[3].Split(new[] { '/' }, 2);

            // The hex values are FILETIME ticks; a value outside that range makes FromFileTimeUtc
            // throw instead of returning false.
            token = new TokenDetails
            {
                _username = pieces[1],
                _expirationUtc = DateTime.FromFileTimeUtc(tokenExpiration),
                _ipAddress = pieces[4],
                _issueUtc = DateTime.FromFileTimeUtc(tokenIssue),
                _details = pieces[6],
                _tokenType = authProvider.First(),
                _authority = authProvider.Skip(1).FirstOrDefault()
            };
            return true;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a null or malformed token string.
        /// </summary>
        public static TokenDetails Parse(string tokenString)
        {
            TokenDetails token;
            if (!TryParse(tokenString, out token))
                throw new ArgumentOutOfRangeException( nameof(tokenString), "Invalid token");
            return token;
        }

        public static TokenDetails Parse(Secret token)
        {
            TokenDetails token2;
            if (!TryParse(token, out token2))
                throw new ArgumentOutOfRangeException(nameof(token), "Invalid token");
            return token2;
        }

        public override string ToString()
        {
            return string.Format("Token(User: {0}, Issued: {1}, Type: {2}, Expiry: {3:o})",
                this.Username, this.IssuingServer, this.TokenType, this.ExpirationUtc );
        }
    }
}
