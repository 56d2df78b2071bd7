/*
 * Shows the credential entry view in global catalog mode after authentication and returns the
 * LogonType the view produces. It traces the post-authentication configuration step first. The
 * configuration result is handed to the view through UsingConfigurator, and the view is owned by
 * the window that IActiveWindowNotify reports as active. No token is created or stored here; the
 * returned LogonType carries only an SSO configuration and a username.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Views;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;

namespace Obrabex.ControlLibraries.Authentication
{
    public sealed class PostLoginEntry : IPostLoginEntry
    {
        private readonly IActiveWindowNotify _activeWindowNotify;
        private readonly IConfigurationResult _configurationResult;
        private readonly ITraceSource<TraceCodes> _logger;

        public PostLoginEntry(
            ITraceSource<TraceCodes> logger,
            IActiveWindowNotify activeWindowNotify,
            IConfigurationResult configurationResult)
        {
            _logger = logger;
            _activeWindowNotify = activeWindowNotify;
            _configurationResult = configurationResult;
        }

        public LogonType Create()
        {
            _logger.Trace(TraceCodes.PostAuthConfiguration);

            return CredentialEntryView.CreateWithDisplayMode(CredentialDisplayMode.ConfiguredForGlobalCatalogMode(), FileReaderCache.ObrabexFileReader)
                .UsingConfigurator(_configurationResult)
                .UsingOwner(_activeWindowNotify.ActiveOutlookWindow()).ShowScreenAndReturnLogonType();
        }
    }
}
