/*
 * Signs a user in directly against ESI with a username and password. The connection yields a
 * "Refresh" token, which is protected for this computer, saved as an auto-sign-in EsiDirect token
 * and passed to the success callback. Any exception, including a failed save, goes to the failure
 * callback with its message.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.Authentication.Services.Providers
{
    public class EsiDirectAuthentication : ICredentialValidation
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IPersistentRefreshTokenFactory _persistentRefreshTokenFactory;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        internal EsiDirectAuthentication(IServiceConnectionFactory serviceConnectionFactory,
            IPersistentRefreshTokenFactory persistentRefreshTokenFactory, ITraceSource<TraceCodes> logger)
        {
            _serviceConnectionFactory = serviceConnectionFactory;
            _persistentRefreshTokenFactory = persistentRefreshTokenFactory;
            _logger = logger;
        }

        public void ValidateCredentials(ICredentialResult result, string username, Secret password)
        {
            try
            {
                using (var connection = _serviceConnectionFactory.CreateServiceConnection(username, password))
                {
                    // Unlike the ADFS paths, this asks for a "Refresh" token type.
                    var refreshToken = connection.GetToken(new TokenRequest {TokenType = "Refresh"});

                    var refreshTokenSecret = Secret.FromString(refreshToken).Protect(SecretProtection.AppendComputer);
                    // The plain token is zeroized only after Protect has produced the stored
                    // Secret.
                    Secret.Zeroize(refreshToken);

                    var persistentRefreshToken = new PersistentRefreshToken(refreshTokenSecret)
                    {
                        Mode = ClientSsoMode.EsiDirect,
                        AutoSignIn = true
                    };

                    // Saving comes before the success callback, so the listener sees the token
                    // already persisted; if the save fails, failure is reported instead.
                    _persistentRefreshTokenFactory.Save(persistentRefreshToken);

                    _logger.Trace(TraceCodes.EsiDirectAuthenticationSucceeded);

                    // result must be non-null, since both branches call it directly.
                    result.ValidationSuccess(new SuccessModel {RefreshToken = refreshTokenSecret});
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.EsiDirectAuthenticationFailed, e.Message);
                result.ValidationFailure(new FailureModel {Reason = e.Message});
            }
        }
    }
}
