/*
 * Loads the server configuration for the current Windows user when the object is built, and on
 * request builds client SSO settings from that configuration's IdP host. The constructor stores
 * both dependencies and then runs Init, so domain or default loading is done before
 * SsoConfiguration can be called.
 */
using System;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication.Services
{
    public sealed class SsoFactory : ISsoFactory
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IEsiServerConfiguration _serverConfiguration;

        public SsoFactory(IEsiServerConfiguration serverConfiguration, ITraceSource<TraceCodes> logger)
        {
            _serverConfiguration = serverConfiguration;
            _logger = logger;
            Init(_serverConfiguration);
        }

        /// <summary>
        /// The domain-qualified name, such as DOMAIN\name, is used only when the server requires a
        /// username and knows the user's domain. In every other case the default configuration is
        /// loaded, including when the domain name is blank.
        /// </summary>
        public void Init(IEsiServerConfiguration config)
        {
            string userProfile = null;
            if (_serverConfiguration.RequiresUsername &&
                !string.IsNullOrWhiteSpace(Environment.UserDomainName) &&
                _serverConfiguration.DomainKeyExists(Environment.UserDomainName))
            {
                userProfile = Environment.UserDomainName + "\\" + Environment.UserName;
            }

            if (!string.IsNullOrWhiteSpace(userProfile))
            {
                var domain = config.GetDomain(userProfile);
                config.Load(domain);
            }
            else
            {
                config.LoadDefault(config);
            }
        }

        /// <summary>
        /// Never throws. A null parse result gives a default configuration, and so does any
        /// exception, which is also traced with its message.
        /// </summary>
        public ClientSsoConfiguration SsoConfiguration()
        {
            try
            {
                return ClientSsoConfiguration.Parse(_serverConfiguration.IdpHost) ?? new ClientSsoConfiguration();
            }
            catch (Exception ex)
            {
                _logger.Trace(TraceCodes.LoadSsoConfigurationFailed, new object[] {ex.Message});
                return new ClientSsoConfiguration();
            }
        }
    }
}
