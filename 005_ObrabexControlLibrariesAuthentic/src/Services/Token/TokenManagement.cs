/*
 * Decides SSO start-up and sign-out behaviour from the configured SSO mode and the stored token.
 * It also turns refresh or session tokens into fresh session tokens through a service connection
 * to the ESI host. The mode comes from ISsoFactory, stored tokens from
 * IPersistentRefreshTokenFactory and connections from IServiceConnectionFactory. Renewal failures
 * are traced and return an empty UserToken instead of throwing. Authentication failures are also
 * reported to TokenResults, so it must be assigned before renewal for those reports to be made.
 */
using System;
using System.Security.Authentication;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.ControlLibraries.Authentication.Services.Providers;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using ITraceSource = Obrabex.Common.Diagnostics.ITraceSource<Obrabex.ControlLibraries.Authentication.ErrorCodes.TraceCodes>;

namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
    internal sealed class TokenManagement : ITokenManagement
    {
        private readonly ISsoFactory _ssoFactory;
        private readonly IPersistentRefreshTokenFactory _tokenFactory;
        private readonly IClientConfiguration _clientConfiguration;
        private readonly IEsiServerConfiguration _serverConfiguration;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;
        private readonly ITraceSource _logger;

        public TokenManagement(
            ISsoFactory ssoFactory,
            IPersistentRefreshTokenFactory tokenFactory,
            IClientConfiguration clientConfiguration,
            IEsiServerConfiguration serverConfiguration,
            IServiceConnectionFactory serviceConnectionFactory,
            ITraceSource logger)
        {
            _ssoFactory = ssoFactory;
            _tokenFactory = tokenFactory;
            _clientConfiguration = clientConfiguration;
            _serverConfiguration = serverConfiguration;
            _serviceConnectionFactory = serviceConnectionFactory;
            _logger = logger;
        }

        /// <summary>
        /// Optional failure callback. Its direct uses in this class are null-conditional, so
        /// leaving it null only suppresses the reports made here.
        /// </summary>
        public ITokenResults TokenResults { get; set; }

        /// <summary>
        /// Falls back to the current auth server profile when EsiHost is null or empty.
        /// </summary>
        public string AuthenticationServer => string.IsNullOrEmpty(_serverConfiguration.EsiHost)
            ? AuthServerProfile.Current.AuthenticationServer
            : _serverConfiguration.EsiHost;

        /// <summary>
        /// The WS-Federation modes start silently if auto WS-Fed is on, or if the stored token has
        /// the same mode and is alive. Both NTLM modes always start silently. None needs a stored
        /// token with mode None that is alive. Every other mode returns false.
        /// </summary>
        public bool IsSilentStartUp()
        {
            var mode = _ssoFactory.SsoConfiguration().Mode;
            var userToken = new UserToken(_tokenFactory.Load());

            if (mode == ClientSsoMode.WsFederation || mode == ClientSsoMode.ForceWsFederation || mode == ClientSsoMode.WsFedAzureAd)
            {
                //Web-client or Outlook side-pane launches a task pane to start up transparently if auto WS-Fed is enabled.
                return _clientConfiguration.UserSettings().AutoWsfed || (userToken.Mode == mode && userToken.IsAlive);
            }

            //Thick-client and Outlook taskpane logins have auto-login if they are SSO enabled.
            //Consider no auth as SSO enabled
            if (mode == ClientSsoMode.NtlmOnly 
                || mode == ClientSsoMode.Ntlm 
                || (mode == ClientSsoMode.None && userToken.Mode == mode && userToken.IsAlive))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sign-out is refused for NtlmOnly, OpenIdAzureAd and the three WS-Federation modes. It is
        /// allowed for every other mode, including Ntlm and None.
        /// </summary>
        public bool IsSignOutAllowed()
        {
            var mode = _ssoFactory.SsoConfiguration().Mode;
            return mode != ClientSsoMode.NtlmOnly && mode != ClientSsoMode.OpenIdAzureAd && mode != ClientSsoMode.WsFederation &&
                   mode != ClientSsoMode.ForceWsFederation && mode != ClientSsoMode.WsFedAzureAd;
        }

        public string TokenPath => _tokenFactory.TokenStore.TokenPath();

        public void DeleteToken()
        {
            _tokenFactory.TokenStore.Delete();
        }

        /// <summary>
        /// Unparsable input gives an empty Secret, and refresh tokens are exchanged for a session
        /// token. A session token whose expiry is at or before now is renewed; an expiry exactly
        /// equal to UtcNow counts as expired. An unexpired token is returned as passed in.
        /// </summary>
        public Secret AcquireSessionToken(Secret token)
        {
            if (!TokenDetails.TryParse(token, out var details))
            {
                return new Secret();
            }

            if (details.TokenType == "Refresh")
            {
                return SessionTokenFromRefreshToken(token);
            }

            // If expired we need to refresh
            if (details.ExpirationUtc <= DateTime.UtcNow)
            {
                return RenewSessionToken(token).Secret;
            }

            // Return the session token verbatim
            return token;
        }

        private Secret SessionTokenFromRefreshToken(Secret refreshToken)
        {
            return new RefreshTokenAuthentication(_serviceConnectionFactory, _tokenFactory, _logger).ExchangeForFull(_serverConfiguration.EsiHost, refreshToken, TokenResults);
        }

        /// <summary>
        /// Same exchange as for a refresh token, but it passes null instead of TokenResults.
        /// </summary>
        public Secret SessionTokenFromRefreshTokenWithoutTokenFailure(Secret refreshToken)
        {
            return new RefreshTokenAuthentication(_serviceConnectionFactory, _tokenFactory, _logger).ExchangeForFull(_serverConfiguration.EsiHost, refreshToken, null);
        }

        public UserToken RenewToken(UserToken userToken)
        {
            // Any type other than "Refresh" is treated as a session token.
            return userToken.TokenType == "Refresh" ? RenewRefreshToken(userToken) : RenewSessionToken(userToken.Secret);
        }

        private UserToken RenewRefreshToken(UserToken userToken)
        {
            try
            {
                // Connects with the existing refresh token and an empty second argument, then
                // requests a new token of the same type.
                using (var serviceConnection = _serviceConnectionFactory.CreateServiceConnection(_serverConfiguration.EsiHost, string.Empty, userToken.Secret))
                {
                    var token = serviceConnection.GetToken(
                        new TokenRequest
                        {
                            TokenType = userToken.TokenType
                        });

                    // The new token is protected for the Windows user and keeps the old token's
                    // AutoSignIn and Mode before it is saved.
                    var refreshToken = new PersistentRefreshToken(Secret.FromString(token)
                            .Protect(SecretProtection.WindowsUser))
                        {
                            AutoSignIn = userToken.AutoSignIn,
                            Mode = userToken.Mode
                        };

                    // The raw token string is zeroized once it has been copied into the Secret.
                    Secret.Zeroize(token);

                    _tokenFactory.Save(refreshToken);

                    var renewedUserToken = new UserToken(refreshToken);

                    // Tokens of type "ViaSSO" are logged as "Full".
                    _logger.Trace(TraceCodes.RenewTokenSucceed, userToken.TokenType == "ViaSSO" ? "Full" : userToken.TokenType, renewedUserToken.ExpirationUtc);

                    return renewedUserToken;
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.RenewTokenFailed, userToken.TokenType == "ViaSSO" ? "Full" : userToken.TokenType, e.Message);

                // The types are compared exactly, so subclasses of these exceptions are only
                // traced and not reported to TokenResults.
                if (e.GetType() == typeof(AuthenticationException) || e.GetType() == typeof(AccessDeniedException))
                {
                    TokenResults?.TokenUpdatedFailure(TokenResultFailedTypes.AuthenticationFailed);
                }
            }

            return new UserToken();
        }

        private UserToken RenewSessionToken(Secret sessionToken)
        {
            try
            {
                // Parse throws on bad input; the catch below handles that and the method returns
                // an empty UserToken.
                var details = TokenDetails.Parse(sessionToken);

                using (var serviceConnection = _serviceConnectionFactory.CreateServiceConnection(_serverConfiguration.EsiHost, null, sessionToken))
                {
                    var token = serviceConnection.GetToken(new TokenRequest
                    {
                        TokenType = details.TokenType
                    });

                    var session = Secret.FromString(token);

                    Secret.Zeroize(token);

                    _logger.Trace(TraceCodes.RefreshingSessionTokenSucceeded);

                    // Unlike refresh renewal, the new session token is neither protected nor
                    // saved.
                    return new UserToken(new PersistentRefreshToken(session));
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.RefreshingSessionTokenFailed, e);

                // Only an exact AuthenticationException is reported here; AccessDeniedException is
                // not.
                if (e.GetType() == typeof(AuthenticationException))
                {
                    TokenResults?.TokenUpdatedFailure(TokenResultFailedTypes.AuthenticationFailed);
                }
            }

            return new UserToken();
        }
    }
}
