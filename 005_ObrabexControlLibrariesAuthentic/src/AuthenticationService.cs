/*
 * Decides whether a stored refresh token can be reused or an interactive login is needed, and
 * tracks whether the client is online. Authenticate and OfflineAuthenticate both initialize the
 * SSO factory with the server configuration first, because TryLoadToken reads the SSO mode from
 * that factory. A stored token is accepted only when it is alive and its mode matches the
 * configured mode, or the configured mode is Global. When online, the token is also exchanged
 * through token management, and an empty exchange result forces a login. While offline, both Login
 * overloads return an empty UserToken instead of showing a view.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication
{
    public class AuthenticationService : IAuthenticationService, INetworkStatus
    {
        private readonly ILoginEntry                                        _credentialViewFactory;
        private readonly ITraceSource<TraceCodes>                           _logger;
        private readonly IEsiRegistry                                       _esiRegistry;
        private readonly IPostLoginEntry                                    _postLoginEntry;
        private readonly IConfigurationResult                               _configurationResult;
        private readonly ITokenManagement                                   _tokenManagement;
        private readonly IEsiServerConfiguration                            _serverConfiguration;
        private readonly ISsoFactory                                        _ssoFactory;
        private readonly IPersistentRefreshTokenFactory                     _tokenFactory;
        /// <summary>
        /// Starts true, so until WorkOnline is called through Network(), logins return empty tokens
        /// and TryLoadToken skips the token exchange.
        /// </summary>
        public bool IsOffline { get; private set; } = true;

        public AuthenticationService(IEsiServerConfiguration configuration,
                                     ISsoFactory             sso,
                                     ILoginEntry             credentialViewFactory,
                                     IPersistentRefreshTokenFactory   tokenFactory,
                                     ITraceSource<TraceCodes> logger,
                                     IEsiRegistry            esiRegistry,
                                     IPostLoginEntry         postLoginEntry,
                                     IConfigurationResult    configurationResult,
                                     ITokenManagement        tokenManagement)
        {
            _serverConfiguration = configuration;
            _credentialViewFactory = credentialViewFactory;
            _tokenFactory = tokenFactory;
            _logger = logger;
            _esiRegistry = esiRegistry;
            _postLoginEntry = postLoginEntry;
            _configurationResult = configurationResult;
            _tokenManagement = tokenManagement;
            _ssoFactory = sso;
        }

        /// <summary>
        /// Never calls Login; the result is either the stored token or an empty UserToken.
        /// </summary>
        public UserToken OfflineAuthenticate()
        {
            _ssoFactory.Init(_serverConfiguration);

            UserToken userToken = null;
            if (TryLoadToken(ref userToken))
            {
                return userToken;
            }

            return new UserToken();
        }

        public UserToken Authenticate(string username = "")
        {
            _ssoFactory.Init(_serverConfiguration);


            UserToken userToken = null;
            if (TryLoadToken(ref userToken))
            {
                if (userToken.Mode == ClientSsoMode.Password || userToken.Username.Equals(username, StringComparison.InvariantCultureIgnoreCase) || _serverConfiguration.IdpHost != "auto://")
                {
                    // Online with global catalog contact, the token's user is looked up again; if
                    // that lookup was not correct on the first attempt, SSO is re-initialized and
                    // a login runs with the looked-up SSO configuration.
                    if (!IsOffline && _serverConfiguration.GcContactRequired)
                    {
                        var autoConfig = _configurationResult.Configuration(userToken.Username);
                        if (!autoConfig.CorrectFirstAttempt)
                        {
                            _ssoFactory.Init(_serverConfiguration);
                            return Login(new LogonType(autoConfig.ClientSsoConfiguration, userToken.Username));
                        }

                        // Runs only after a correct first attempt, recording the ESI host for the
                        // current user before the stored token is returned.
                        _esiRegistry.CurrentUserSwitch().WriteGlobalCatalog(_serverConfiguration.EsiHost);
                    }
                    return userToken;
                }
            }

            // The comparison here is case-sensitive, so names that differ only in case are traced
            // as a mismatch. userToken can also be non-null after a failed exchange in
            // TryLoadToken.
            if (userToken != null && userToken.Username != username)
            {
                _logger.Trace(TraceCodes.TokenUsernameMismatch, userToken.Username, username);
            }
            // A null username becomes empty before the view is shown.
            return Login(username ?? string.Empty);
        }

        /// <summary>
        /// Returns this same instance, so WorkOnline and WorkOffline, which are explicit interface
        /// members, change the IsOffline state that every login path reads.
        /// </summary>
        public INetworkStatus Network()
        {
            return this;
        }

        void INetworkStatus.WorkOnline()
        {
            IsOffline = false;
            _logger.Trace(TraceCodes.WorkOnline);
        }

        void INetworkStatus.WorkOffline()
        {
            IsOffline = true;
            _logger.Trace(TraceCodes.WorkOffline);
        }

        private UserToken Login(string username)
        {
            if (IsOffline)
            {
                return new UserToken();
            }

            // With global catalog contact required, the ESI host is written only when the returned
            // token is alive; a cancelled or failed login writes nothing.
            if (_serverConfiguration.GcContactRequired)
            {
                var token = _credentialViewFactory.Create(username);
                if (token.IsAlive)
                {
                    _esiRegistry.CurrentUserSwitch().WriteGlobalCatalog(_serverConfiguration.EsiHost);
                }
                return token;
            }

            return _credentialViewFactory.Create(username);
        }

        /// <summary>
        /// Unlike the string overload, this path never writes the global catalog entry.
        /// </summary>
        private UserToken Login(LogonType logon)
        {
            if (IsOffline)
            {
                return new UserToken();
            }

            return _credentialViewFactory.Create(logon);
        }

        /// <summary>
        /// Has no offline check and always goes straight to the password-change screen.
        /// </summary>
        public UserToken ChangePassword(UserToken userToken)
        {
            return _credentialViewFactory.Modify(userToken);
        }

        /// <summary>
        /// The result is val != null, so a caller passing a non-null val gets true even when
        /// nothing usable was loaded; the callers here always pass null.
        /// </summary>
        public bool TryLoadToken(ref UserToken val)
        {
            var userToken = new UserToken(_tokenFactory.Load());

            var ssoMode = _ssoFactory.SsoConfiguration().Mode;
            if (userToken.IsAlive)
            {
                if (userToken.Mode == ssoMode || ssoMode == ClientSsoMode.Global)
                {
                    _logger.Trace(TraceCodes.LoadAuthenticationToken, userToken.Mode);
                    val = userToken;
                    // val is already assigned here, so a failed exchange gives the caller the
                    // token together with a false result. While offline no exchange is tried and
                    // the token is accepted as loaded.
                    if (!IsOffline && userToken.ExchangeForFullWithoutTokenFailure(_tokenManagement).IsEmpty)//invalidate saved token
                    {
                        return false;
                    }
                }
            }
            return val != null;
        }
    }
}
