/*
 * Wraps a persisted refresh token, exposes the details parsed from its secret and keeps a cached
 * session token. A UserToken built without a token, or from one whose GetToken returns null, is
 * signed out, with an empty secret and a RenewAt a year in the past. Both session-token methods
 * share one cache and reuse it while its parsed expiry lies ahead.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;

#pragma warning disable 1591

namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
    public class UserToken
    {
        /// <summary>
        /// With RenewAt a year back, a default token is already past its renewal time.
        /// </summary>
        private readonly PersistentRefreshToken _refreshToken = new PersistentRefreshToken
        {
            RenewAt = DateTime.Now.AddYears(-1)
        };

        private Secret _sessionToken;

        private TokenDetails _details = new TokenDetails();

        private Secret _secret = new Secret();

        public UserToken()
        {
        }

        public UserToken(PersistentRefreshToken refreshToken)
        {
            _refreshToken = new PersistentRefreshToken {RenewAt = DateTime.Now.AddYears(-1)};
            _details = new TokenDetails();
            _secret = new Secret();

            // A null refreshToken or a null token leaves the instance signed out, with the
            // defaults set above.
            var token = refreshToken?.GetToken();
            if (token == null) return;
            // Assigning through the property also parses the token details.
            Secret = token;
            _refreshToken = refreshToken;
            IsSignedIn = true;
        }

        public bool IsSignedIn { get; }

        public Secret Secret
        {
            get => _secret;
            private set
            {
                _secret = value;
                // If parsing fails, _details falls back to empty details, so the token reads as
                // not alive.
                if (!TokenDetails.TryParse(_secret, out _details)) _details = new TokenDetails();
            }
        }

        public bool AutoSignIn => _refreshToken.AutoSignIn;

        public DateTime ExpirationUtc => _details.ExpirationUtc;

        public DateTime? RenewAt => _refreshToken.RenewAt;

        public ClientSsoMode Mode => _refreshToken.Mode;

        public string Username => _details.Username;

        public string TokenType => _details.TokenType;

        public bool IsAlive => ExpirationUtc > DateTime.UtcNow;

        public Secret AcquireSessionToken(ITokenManagement tokenManagement)
        {
            // The cached session token is reused only while its own parsed expiry is after now;
            // otherwise a new one is fetched from the refresh Secret and cached.
            if (_sessionToken != null && TokenDetails.TryParse(_sessionToken, out var sessionTokenDetails) &&
                sessionTokenDetails.ExpirationUtc > DateTime.UtcNow) return _sessionToken;

            return _sessionToken = tokenManagement.AcquireSessionToken(Secret);
        }

        public Secret ExchangeForFullWithoutTokenFailure(ITokenManagement tokenManagement)
        {
            if (_sessionToken != null && TokenDetails.TryParse(_sessionToken, out var sessionTokenDetails) &&
                sessionTokenDetails.ExpirationUtc > DateTime.UtcNow) return _sessionToken;

            // This shares _sessionToken with AcquireSessionToken, so a token fetched by either
            // method is returned by the other until it expires.
            return _sessionToken = tokenManagement.SessionTokenFromRefreshTokenWithoutTokenFailure(Secret);
        }
    }
}
