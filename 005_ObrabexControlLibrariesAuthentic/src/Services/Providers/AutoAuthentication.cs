/*
 * Asks a service connection for the login address tied to a user name and turns it into a client
 * single sign-on configuration inside a success result. Any exception along the way becomes a
 * failure result carrying its message, so callers get a result object instead of an exception.
 */
namespace Obrabex.ControlLibraries.Authentication.Services.Providers
{
    using Obrabex.ControlLibraries.Authentication.Contracts;
    using Obrabex.ControlLibraries.Authentication.ErrorCodes;
    using Obrabex.ControlLibraries.Authentication.Models;
    using Obrabex.Libraries.Diagnostics;
    using Obrabex.Libraries.MachineEnvironments;
    using Obrabex.Sdx.ClientServer.CommonData;
    using System;

    internal class AutoAuthentication : IConfigurationResult
    {
        private readonly ITraceWrapper _logger;

        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        internal AutoAuthentication(IServiceConnectionFactory serviceConnectionFactory, ITraceWrapper logger)
        {
            _serviceConnectionFactory = serviceConnectionFactory;
            _logger = logger;
        }

        public IAutoConfigurationResult Configuration(string username)
        {
            try
            {
                // A new connection is opened for each call, and the using block disposes it
                // whether the method returns or throws.
                using (var conn = _serviceConnectionFactory.CreateServiceConnection())
                {
                    var result = conn.GetLoginUri(username, null, null);

                    // If the reply is null, empty or whitespace, this default-mode configuration
                    // is returned and the call still counts as a success.
                    var configuration = new ClientSsoConfiguration { Mode = default(ClientSsoMode) };

                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        // Any exception thrown while parsing the reply is caught below and becomes
                        // a failure result.
                        configuration = ClientSsoConfiguration.Parse(result);
                    }

                    _logger.Trace(TraceCodes.AutoAuthenticationSuceeded);
                    return AutoConfigurationResult.CreateSuccessResult(configuration);
                }
            }
            catch (Exception exception)
            {
                _logger.Trace(TraceCodes.AutoAuthenticationFailed, exception.Message);
                return AutoConfigurationResult.CreateFailureResult(exception.Message);
            }
        }
    }
}
