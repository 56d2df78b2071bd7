/*
 * Maps an exception raised during automatic authentication to a configuration result. A
 * redirect-site fault passes its details string to the caller's action, and anything else is
 * traced and returned as a failure carrying the exception message.
 */
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using System;
using System.Security.Authentication;

namespace Obrabex.ControlLibraries.Authentication.Exceptions
{
    internal sealed class AuthenticationExceptionHandler : IExceptionHandler
    {
        private readonly ITraceSource<TraceCodes> _logger;

        public AuthenticationExceptionHandler(ITraceSource<TraceCodes> logger)
        {
            _logger = logger;
        }

        public IAutoConfigurationResult Handle(Exception exception, Func<string, IAutoConfigurationResult> action)
        {
            // Both conditions are needed: the outer AuthenticationException and an inner
            // ConnectionPointException carrying these codes. Any other fault falls through to
            // failure.
            if (exception is AuthenticationException && exception.InnerException is ConnectionPointException connectionPointException
                && (connectionPointException.Is(CPFaultCode.Authentication, CPFaultSubCode.RedirectSite)))
            {
                return action(connectionPointException.Details);
            }

            _logger.Trace(TraceCodes.AutoAuthenticationFailed, exception.Message);

            return AutoConfigurationResult.CreateFailureResult(exception.Message);
        }
    }
}
