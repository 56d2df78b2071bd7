/*
 * Signs in through ADFS, either with a username and password or with the current Kerberos
 * identity, and turns the returned full token into a persisted SAML-mode refresh token. Both paths
 * open a connection from the factory, request a "Full" token, protect it bound to the user SID,
 * save it through the token factory and trace the outcome. The credential path reports through the
 * ICredentialResult callbacks. The Kerberos path returns a UserToken, which is an empty,
 * signed-out token when anything throws.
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
    internal sealed class AdfsAuthentication : ICredentialValidation
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IPersistentRefreshTokenFactory _persistentRefreshTokenFactory;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        public AdfsAuthentication(IServiceConnectionFactory serviceConnectionFactory,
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
                using (var connection = _serviceConnectionFactory.CreateAdfsServiceConnection(username, password))
                {
                    var refreshToken = connection.GetToken(new TokenRequest {TokenType = "Full"});
                    // AppendSid ties the protection to the user's SID, unlike the ESI direct
                    // paths, which use AppendComputer.
                    var refreshTokenSecret = Secret.FromString(refreshToken).Protect(SecretProtection.AppendSid);
                    // The plain token reaches Zeroize only after it has been wrapped, so these two
                    // lines must keep this order.
                    Secret.Zeroize(refreshToken);

                    var persistentRefreshToken = new PersistentRefreshToken(refreshTokenSecret)
                    {
                        Mode = ClientSsoMode.Saml, AutoSignIn = true
                    };

                    // The token is saved before the success callback runs, so a listener sees it
                    // already stored.
                    _persistentRefreshTokenFactory.Save(persistentRefreshToken);

                    _logger.Trace(TraceCodes.AdfsDirectAuthenticationSucceed);
                    result.ValidationSuccess(new SuccessModel {RefreshToken = refreshTokenSecret});
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.AdfsDirectAuthenticationFailed, e.Message);
                // Any exception lands here, including a failed save, and only its message is
                // reported.
                result.ValidationFailure(new FailureModel {Reason = e.Message});
            }
        }

        public UserToken KerberosAuthenticate()
        {
            try
            {
                using (var connection = _serviceConnectionFactory.CreateKerberosServiceConnection())
                {
                    var refreshToken = connection.GetToken(new TokenRequest {TokenType = "Full"});

                    var refreshTokenSecret = Secret.FromString(refreshToken).Protect(SecretProtection.AppendSid);
                    Secret.Zeroize(refreshToken);

                    var persistentRefreshToken = new PersistentRefreshToken(refreshTokenSecret)
                    {
                        Mode = ClientSsoMode.Saml, AutoSignIn = true
                    };

                    _persistentRefreshTokenFactory.Save(persistentRefreshToken);

                    _logger.Trace(TraceCodes.AdfsAuthenticationSuceeded);

                    return new UserToken(persistentRefreshToken);
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.AdfsAuthenticationFailed, e.Message);
            }

            // Reached only after a caught exception; the parameterless UserToken has IsSignedIn
            // false and an empty Secret.
            return new UserToken();
        }
    }
}
