/*
 * Changes a user's ESI password and then signs in again with the new one. ChangePassword connects
 * with the old password and sends both passwords as XML-serialized secrets. ValidateCredentials
 * then opens a second connection with the new password, requests a "Refresh" token, protects it
 * for this computer and saves it as an auto-sign-in EsiDirect token. The protected token goes to
 * the success callback, and any exception from either step goes to the failure callback with its
 * message.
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
    public class ChangePasswordValidator : IChangePasswordValidator
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IPersistentRefreshTokenFactory _persistentRefreshTokenFactory;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        internal ChangePasswordValidator(IServiceConnectionFactory serviceConnectionFactory,
            IPersistentRefreshTokenFactory persistentRefreshTokenFactory, ITraceSource<TraceCodes> logger)
        {
            _serviceConnectionFactory = serviceConnectionFactory;
            _persistentRefreshTokenFactory = persistentRefreshTokenFactory;
            _logger = logger;
        }

        public void ChangePassword(IChangePasswordResults passwordChangeResults, string username, Secret oldPassword,
            Secret newPassword)
        {
            try
            {
                //Change password
                using (var connection = _serviceConnectionFactory.CreateServiceConnection(username, oldPassword))
                {
                    connection.ChangePassword(new SecretSerializerXmlString(oldPassword),
                        new SecretSerializerXmlString(newPassword));
                    _logger.Trace(TraceCodes.PasswordChangeSucceed);
                }

                // validate new credentials
                var refreshToken = ValidateCredentials(username, newPassword);

                // The results object may be null; the null-conditional calls then skip reporting,
                // but the token is still saved.
                passwordChangeResults?.PasswordChangeSuccess(new SuccessModel {RefreshToken = refreshToken});
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.PasswordChangeFailed, e.Message);

                passwordChangeResults?.PasswordChangeFailure(new FailureModel {Reason = e.Message});
            }
        }

        /// <summary>
        /// Throws on any connection, token or save error and leaves handling to ChangePassword's
        /// catch.
        /// </summary>
        private Secret ValidateCredentials(string username, Secret password)
        {
            // validate new credentials
            using (var connection = _serviceConnectionFactory.CreateServiceConnection(username, password))
            {
                var refreshToken = connection.GetToken(new TokenRequest {TokenType = "Refresh"});

                // AppendComputer binds the protected token to this computer, as
                // EsiDirectAuthentication does.
                var refreshTokenSecret = Secret.FromString(refreshToken).Protect(SecretProtection.AppendComputer);
                // Zeroize runs only after the wrapped Secret exists, so the order of these lines
                // matters.
                Secret.Zeroize(refreshToken);

                var persistentRefreshToken = new PersistentRefreshToken(refreshTokenSecret)
                {
                    Mode = ClientSsoMode.EsiDirect,
                    AutoSignIn = true
                };

                _persistentRefreshTokenFactory.Save(persistentRefreshToken);

                _logger.Trace(TraceCodes.EsiDirectAuthenticationSucceeded);

                return refreshTokenSecret;
            }
        }
    }
}
