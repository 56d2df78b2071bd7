/*
 * Shows the interactive sign-in screens and returns the resulting UserToken. Create(string)
 * chooses a screen from the current SSO mode: a browser-style AuthenticationView for
 * MobilePhoneScreen, OAuthScreen and AzureScreen, a per-user configuration lookup for Global,
 * Kerberos then credentials for ADFS, and otherwise a username entry screen. Create(LogonType) and
 * the Global fallback run LogonAutoModeWrapper, which loops between an auto-mode entry screen and
 * LogonAutoMode until a view completes. Every view is owned by the window returned from
 * IActiveWindowNotify.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.Authentication.Services.Providers;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.Authentication.Views;
using Obrabex.ControlLibraries.Authentication.ViewsResults;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;

namespace Obrabex.ControlLibraries.Authentication
{
    public sealed class LoginEntry : ILoginEntry
    {
        private readonly IActiveWindowNotify _activeWindowNotify;
        private readonly IConfigurationResult _configurationResult;
        private readonly IServiceConnectionFactory _connectionFactory;
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IEsiServerConfiguration _serverConfiguration;
        private readonly ISsoFactory _ssoFactory;
        private readonly IPersistentRefreshTokenFactory _tokenFactory;

        public LoginEntry(
            IServiceConnectionFactory connectionFactory,
            IEsiServerConfiguration serverConfiguration,
            ISsoFactory ssoFactory,
            IPersistentRefreshTokenFactory tokenFactory,
            ITraceSource<TraceCodes> logger,
            IActiveWindowNotify activeWindowNotify,
            IConfigurationResult configurationResult)
        {
            _serverConfiguration = serverConfiguration;
            _ssoFactory = ssoFactory;
            _tokenFactory = tokenFactory;
            _connectionFactory = connectionFactory;
            _logger = logger;
            _activeWindowNotify = activeWindowNotify;
            _configurationResult = configurationResult;
        }

        public UserToken Create(string username)
        {
            var clientConfiguration = _ssoFactory.SsoConfiguration();
            _logger.Trace(TraceCodes.AuthenticationMode, clientConfiguration.Mode);

            // These three modes sign in through AuthenticationView with the username prefilled,
            // and no credential validator is involved.
            if (clientConfiguration.Mode == ClientSsoMode.MobilePhoneScreen
                || clientConfiguration.Mode == ClientSsoMode.OAuthScreen
                || clientConfiguration.Mode == ClientSsoMode.AzureScreen)
            {
                return AuthenticationView.Create(_serverConfiguration, _connectionFactory, _tokenFactory, _logger)
                    .UsingClientConfiguration(clientConfiguration)
                    .SetOwner(_activeWindowNotify.ActiveOutlookWindow())
                    .WithUsername(username).ShowScreenAndReturnToken();
            }

            // For Global, a per-user configuration decides. A non-Password SSO configuration opens
            // its screen directly. A missing one, or a Password one, falls back to the auto-mode
            // loop starting at the entry screen.
            if (clientConfiguration.Mode == ClientSsoMode.Global)
            {
                var headlessConfiguration = _configurationResult.Configuration(username);
                if (!(headlessConfiguration.ClientSsoConfiguration is null) && 
                    headlessConfiguration.ClientSsoConfiguration.Mode != ClientSsoMode.Password)
                {
                    return AuthenticationView.Create(_serverConfiguration, _connectionFactory, _tokenFactory, _logger)
                        .UsingClientConfiguration(headlessConfiguration.ClientSsoConfiguration)
                        .SetOwner(_activeWindowNotify.ActiveOutlookWindow())
                        .WithUsername(username).ShowScreenAndReturnToken();
                }

                _logger.Trace(TraceCodes.GlobalCatalogMissingSsoFallback);
                return LogonAutoModeWrapper();
            }

            if (clientConfiguration.Mode == ClientSsoMode.ADFS)
            {
                return LogonAdfsMode();
            }

            // Reached for every mode not handled above. DetermineValidator returns null for any
            // mode other than ADFS, Auto or Password, and that null is passed to the view as is.
            return CredentialEntryView.CreateWithDisplayMode(CredentialDisplayMode.ConfiguredForUsernameEntry(), FileReaderCache.ObrabexFileReader)
                .UsingValidator(DetermineValidator(clientConfiguration))
                .UsingOwner(_activeWindowNotify.ActiveOutlookWindow())
                .ShowScreenAndReturnToken();
        }

        public UserToken Create(LogonType logon)
        {
            // Starts the loop without the initial entry screen, so the given logon is tried first;
            // pressing back then shows the auto-mode screen.
            return LogonAutoModeWrapper(false, logon);
        }

        /// <summary>
        /// Tries silent Kerberos sign-in first and returns it when signed in. Otherwise it traces
        /// Auto mode and shows username entry validated by a new AdfsAuthentication.
        /// </summary>
        private UserToken LogonAdfsMode()
        {
            var auth = new AdfsAuthentication(_connectionFactory, _tokenFactory, _logger);
            var kerb = auth.KerberosAuthenticate();

            if (kerb.IsSignedIn)
            {
                return kerb;
            }

            _logger.Trace(TraceCodes.AuthenticationMode, ClientSsoMode.Auto);
            return CredentialEntryView.CreateWithDisplayMode(CredentialDisplayMode.ConfiguredForUsernameEntry(), FileReaderCache.ObrabexFileReader)
                .UsingValidator(new AdfsAuthentication(_connectionFactory, _tokenFactory, _logger))
                .UsingOwner(_activeWindowNotify.ActiveOutlookWindow())
                .ShowScreenAndReturnToken();
        }

        /// <summary>
        /// Returns a ViewResult rather than a token, so the wrapper can tell a back press from a
        /// completed sign-in.
        /// </summary>
        private ViewResult LogonAutoMode(LogonType logonType)
        {
            // A null logon type ends the flow with an empty token instead of failing.
            if (logonType is null)
            {
                return new CompleteViewResult(new UserToken());
            }

            if (logonType.Configuration.Mode == ClientSsoMode.MobilePhoneScreen || logonType.Configuration.Mode == ClientSsoMode.OAuthScreen
                || logonType.Configuration.Mode == ClientSsoMode.AzureScreen)
            {
                return AuthenticationView.Create(_serverConfiguration, _connectionFactory, _tokenFactory, _logger)
                    .UsingClientConfiguration(logonType.Configuration)
                    .SetOwner(_activeWindowNotify.ActiveOutlookWindow())
                    .WithUsername(logonType.Username)
                    .ShowScreenAndReturnViewResult();
            }

            // Global is resolved by a per-user lookup and a recursive call with the resolved
            // configuration. A missing configuration restarts the whole auto-mode loop from its
            // entry screen, and that token is returned as a completed result. Unlike Create, a
            // Password configuration is not excluded here; it reaches the credential view with a
            // direct validator.
            if (logonType.Configuration.Mode == ClientSsoMode.Global)
            {
                var configuration = _configurationResult.Configuration(logonType.Username);
                if (configuration.ClientSsoConfiguration is null)
                {
                    _logger.Trace(TraceCodes.GlobalCatalogMissingSsoFallback);
                    return new CompleteViewResult(LogonAutoModeWrapper());
                }

                return LogonAutoMode(new LogonType(configuration.ClientSsoConfiguration, logonType.Username));
            }

            // The back-press event lets this view end with a BackViewResult, which the wrapper
            // turns into a new entry screen.
            return CredentialEntryView.CreateFromUsername(logonType.Username, FileReaderCache.ObrabexFileReader)
                .UsingValidator(DetermineValidator(logonType.Configuration))
                .UsingBackPressedEvent()
                .UsingOwner(_activeWindowNotify.ActiveOutlookWindow())
                .ShowScreenAndReturnViewResult();
        }

        /// <summary>
        /// Loops until LogonAutoMode completes. On a back result, the next pass shows the auto-mode
        /// screen again with the back result's username filled in. Any other result type repeats
        /// the loop with the same settings.
        /// </summary>
        private UserToken LogonAutoModeWrapper(bool initialScreenRequired = true, LogonType logonType = null)
        {
            // Empty on the first pass, so the first entry screen opens blank.
            var username = string.Empty;
            while (true)
            {
                if (initialScreenRequired)
                {
                    logonType = CredentialEntryView.CreateWithDisplayModeAndUsername(CredentialDisplayMode.ConfiguredForAutoMode(), FileReaderCache.ObrabexFileReader, username)
                        .UsingConfigurator(_configurationResult)
                        .UsingOwner(_activeWindowNotify.ActiveOutlookWindow()).ShowScreenAndReturnLogonType();
                }

                var result = LogonAutoMode(logonType);
                if (result is BackViewResult backResult)
                {
                    initialScreenRequired = true;
                    username = backResult.UserName;
                    continue;
                }

                if (result is CompleteViewResult completeResult)
                {
                    return completeResult.UserToken;
                }
            }
        }

        /// <summary>
        /// ADFS and Auto share the ADFS validator, and Password uses direct authentication. Any
        /// other mode yields null.
        /// </summary>
        private ICredentialValidation DetermineValidator(ClientSsoConfiguration clientConfig)
        {
            ICredentialValidation ret = null;

            if (clientConfig.Mode == ClientSsoMode.ADFS || clientConfig.Mode == ClientSsoMode.Auto)
            {
                ret = new AdfsAuthentication(_connectionFactory, _tokenFactory, _logger);
            }

            if (clientConfig.Mode == ClientSsoMode.Password)
            {
                ret = new EsiDirectAuthentication(_connectionFactory, _tokenFactory, _logger);
            }

            return ret;
        }

        /// <summary>
        /// Shows the password-change screen for the token's user, validated by
        /// ChangePasswordValidator, and returns the token it produces.
        /// </summary>
        public UserToken Modify(UserToken userToken)
        {
            return CredentialEntryView.CreateForPasswordChange(userToken.Username, FileReaderCache.ObrabexFileReader)
                .UsingChangePasswordValidator(new ChangePasswordValidator(_connectionFactory, _tokenFactory, _logger))
                .UsingOwner(_activeWindowNotify.ActiveOutlookWindow())
                .ShowScreenAndReturnToken();
        }
    }
}
