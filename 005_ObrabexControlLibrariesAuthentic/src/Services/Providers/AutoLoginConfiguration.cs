/*
 * Looks up a user's single sign-on configuration by asking the ESI host for a login URI.
 * GetLoginUri tries the configured host once. On an authentication fault with the redirect-site
 * subcode, it stores the new host from the fault details in the shared configuration and asks
 * again. Configuration turns an empty answer into a None-mode setting, parses any other URI, and
 * turns every exception into a failure result.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication.Services.Providers
{
    internal class AutoLoginConfiguration : IConfigurationResult
    {
        private readonly IEsiServerConfiguration _configuration;
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        public AutoLoginConfiguration(ITraceSource<TraceCodes> logger, IServiceConnectionFactory serviceConnectionFactory,
            IEsiServerConfiguration configuration)

        {
            _logger = logger;
            _serviceConnectionFactory = serviceConnectionFactory;
            _configuration = configuration;
        }

        public IAutoConfigurationResult Configuration(string username)
        {
            try
            {
                var siteUri = GetLoginUri(username);

                var siteRedirect = new ClientSsoConfiguration
                {
                    Mode = ClientSsoMode.None
                };

                // A blank or whitespace URI keeps Mode None; a URI that Parse rejects throws and
                // becomes a failure result.
                if (!string.IsNullOrWhiteSpace(siteUri)) siteRedirect = ClientSsoConfiguration.Parse(siteUri);

                _logger.Trace(TraceCodes.AutoAuthenticationSuceeded);
                return AutoConfigurationResult.CreateSuccessResult(siteRedirect);
            }
            catch (Exception ex)
            {
                _logger.Trace(TraceCodes.AutoAuthenticationFailed, ex.Message);
                return AutoConfigurationResult.CreateFailureResult(ex.Message);
            }
        }

        private string GetLoginUri(string username)
        {
            // Only the redirect fault is caught; any other error from the first attempt propagates
            // to Configuration.
            try
            {
                using (var adHocSession = _serviceConnectionFactory.CreateServiceConnection(_configuration.EsiHost))
                {
                    var siteUri = adHocSession.GetLoginUri(username);

                    _logger.Trace(TraceCodes.SuccessfullyRetrievedGlobalCatalogInfo,
                        _configuration.EsiHost);

                    return siteUri;
                }
            }
            catch (System.Security.Authentication.AuthenticationException e)
            when (e.InnerException is ConnectionPointException cpex && cpex.Is(
                      Sdx.ClientServer.CommonData.CPFaultCode.Authentication,
                      Sdx.ClientServer.CSLib.CPFaultSubCode.RedirectSite))
            {
                _logger.Trace(TraceCodes.GlobalCatalogRedirect, _configuration.EsiHost,
                    cpex.Details);

                // This writes the redirect target into the shared configuration, so any code that
                // reads EsiHost from the same configuration object, such as TokenStore, then uses
                // the new host.
                _configuration.EsiHost = cpex.Details;
            }

            // Reached only after a redirect; this retry sits outside the try, so a second redirect
            // or any other error propagates to Configuration's catch.
            using (var adHocSession = _serviceConnectionFactory.CreateServiceConnection(_configuration.EsiHost))
            {
                var siteUri = adHocSession.GetLoginUri(username);

                _logger.Trace(TraceCodes.SuccessfullyRetrievedGlobalCatalogInfo,
                    _configuration.EsiHost);

                return siteUri;
            }
        }
    }
}
