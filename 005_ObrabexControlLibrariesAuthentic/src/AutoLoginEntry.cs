using System;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;

namespace Obrabex.ControlLibraries.Authentication
{
    internal sealed class AutoLoginEntry : IAutoLoginEntry
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IConfigurationResult _configurationResult;

        public AutoLoginEntry(IConfigurationResult configurationResult, ITraceSource<TraceCodes> logger)
        {
            _configurationResult = configurationResult;
            _logger = logger;
        }

        /// <summary>
        /// Returns the identity provider URI for the user, or the auto placeholder URI when no SSO
        /// configuration is found.
        /// </summary>
        public Uri AutoAuthenticationIdp(string username)
        {
            _logger.Trace(TraceCodes.UsingHeadlessAuto);
            var config = _configurationResult.Configuration(username);
            if (!(config.ClientSsoConfiguration is null))
            {
                return config.ClientSsoConfiguration.ToUri();
            }

            return new Uri("auto://");
        }
    }
}
