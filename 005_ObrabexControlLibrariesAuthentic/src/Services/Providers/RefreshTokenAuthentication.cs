/*
 * Turns SAML assertions and existing tokens into ESI tokens over a host connection.
 * ExchangeSamlAssertion asks for a "Refresh" or a "Full" token depending on whether a refresh
 * token is available, and wraps the answer in a UserToken. It persists the token only when it
 * parses as "Refresh", and a disabled-account reply becomes an EsiAccountDisabledFault.
 * ExchangeForFull uses a token as the credential to get a "Full" token and notifies ITokenResults
 * on an authentication failure. IsFullToken only chooses which trace code is logged.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.Authentication.Services.Providers
{
    internal sealed class RefreshTokenAuthentication
    {
        private readonly ITraceSource<TraceCodes> _logger;
        private readonly IPersistentRefreshTokenFactory _persistentRefreshTokenFactory;
        private readonly IServiceConnectionFactory _serviceConnectionFactory;

        internal RefreshTokenAuthentication(IServiceConnectionFactory serviceConnectionFactory,
            IPersistentRefreshTokenFactory persistentRefreshTokenFactory, ITraceSource<TraceCodes> logger)
        {
            _serviceConnectionFactory = serviceConnectionFactory;
            _persistentRefreshTokenFactory = persistentRefreshTokenFactory;
            _logger = logger;
        }

        public Result<UserToken> ExchangeSamlAssertion(ClientSsoMode mode, string host, byte[] samlAssertion,
            bool refreshTokenAvailable)
        {
            try
            {
                using (var connection = _serviceConnectionFactory.CreateServiceConnection(host))
                {
                    var refreshToken = connection.ExchangeSamlAssertion(samlAssertion,
                        new TokenRequest
                        {
                            TokenType = refreshTokenAvailable ? "Refresh" : "Full"
                        });

                    var refreshTokenSecret = Secret.FromString(refreshToken).Protect(SecretProtection.AppendComputer);
                    Secret.Zeroize(refreshToken);

                    var persistentRefreshToken = new PersistentRefreshToken(refreshTokenSecret)
                    {
                        Mode = mode,
                        AutoSignIn = true
                    };

                    // A "Full" answer is returned but not saved, and neither is an unparseable
                    // token, so the stored refresh token is only ever replaced by another refresh
                    // token.
                    if (TokenDetails.TryParse(refreshTokenSecret, out var details) && details.TokenType == "Refresh")
                        _persistentRefreshTokenFactory.Save(persistentRefreshToken);

                    _logger.Trace(TraceCodes.ExchangeSamlAssertionSucceed,
                        mode,
                        refreshTokenAvailable);

                    // Both this UserToken and the fault below are returned as Result<UserToken>
                    // through implicit conversion.
                    return new UserToken(persistentRefreshToken);
                }
            }
            catch (Exception e)
            {
                _logger.Trace(TraceCodes.ExchangeSamlAssertionFailed,
                    e.Message,
                    mode,
                    refreshTokenAvailable);

                // Only a ConnectionPointException inner exception with the AccountDisabled subcode
                // yields a fault; other errors fall through to an empty, signed-out UserToken
                // returned as a success value.
                if (e.InnerException is ConnectionPointException ex &&
                    ex.CPFaultSubCode == Sdx.ClientServer.CSLib.CPFaultSubCode.AccountDisabled)
                    return new Faults.EsiAccountDisabledFault(FaultSource.Create(),
                        new BoundaryFault(FaultSource.Create(), e));
            }

            return new UserToken();
        }

        /// <summary>
        ///     Determins if token passed as secret is a full token type
        /// </summary>
        /// <param name="secret">Token</param>
        /// <returns>True if token contained in secret is a full token type</returns>
        private bool IsFullToken(Secret secret)
        {
            if (secret == null) return false;
            TokenDetails.TryParse(secret, out var currentSecretTokenDetails);
            // The null check covers a TryParse that yields no details, so unparseable secrets
            // count as not full; "ViaSSO" counts as full alongside "Full".
            return currentSecretTokenDetails != null &&
                   (currentSecretTokenDetails.TokenType == "ViaSSO" || currentSecretTokenDetails.TokenType == "Full");
        }

        public Secret ExchangeForFull(string host, Secret secret,
            ITokenResults tokenResults)
        {
            try
            {
                // The passed token acts as the credential, with an empty username.
                using (var connection = _serviceConnectionFactory.CreateServiceConnection(host, string.Empty, secret))
                {
                    var token = connection.GetToken(new TokenRequest {TokenType = "Full"});
                    // Unlike the other paths, this full token is returned unprotected and is not
                    // persisted.
                    var fullToken = Secret.FromString(token);
                    Secret.Zeroize(token);
                    // The trace code depends on the input: an already full token logs a
                    // full-session-token success, and anything else logs a session token check.
                    _logger.Trace(IsFullToken(secret)
                        ? TraceCodes.GetFullSessionTokenSucceeded
                        : TraceCodes.SessionTokenCheckSucceeded);
                    return fullToken;
                }
            }
            catch (Exception e)
            {
                _logger.Trace(IsFullToken(secret) ? TraceCodes.GetFullSessionTokenFailed : TraceCodes.SessionTokenCheckFailed, e.Message);

                // The exact type is compared, so subclasses of AuthenticationException do not
                // notify; a null tokenResults is skipped.
                if (e.GetType() == typeof(System.Security.Authentication.AuthenticationException))
                    if (tokenResults != null)
                        tokenResults.TokenUpdatedFailure(TokenResultFailedTypes.AuthenticationFailed);
            }
            // Reached after any caught exception; callers get an empty Secret rather than null.
            return new Secret();
        }
    }
}
