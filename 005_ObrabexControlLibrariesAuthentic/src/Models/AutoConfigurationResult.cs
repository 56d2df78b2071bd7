/*
 * Result of auto-configuration, built only through two factories: a success holds the parsed SSO
 * configuration and a first-attempt flag, while a failure holds only an error message and sets the
 * flag to false.
 */
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.Sdx.ClientServer.CSLib.cp;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication.Models
{
    public class AutoConfigurationResult : IAutoConfigurationResult
    {
        public ClientSsoConfiguration ClientSsoConfiguration { get; set; }

        public string ErrorMessage { get; set; }

        public bool CorrectFirstAttempt { get; set; }

        /// <summary>
        /// Private, so results can only come from the factories, which keep the success fields and
        /// the failure fields apart.
        /// </summary>
        private AutoConfigurationResult()
        {

        }

        public static IAutoConfigurationResult CreateSuccessResult(
            ClientSsoConfiguration clientSsoConfiguration, bool correctFirstAttempt = true)
        {
            return new AutoConfigurationResult
            {
                CorrectFirstAttempt = correctFirstAttempt,
                ClientSsoConfiguration = clientSsoConfiguration
            };
        }

        /// <summary>
        /// A failure leaves ClientSsoConfiguration null, so callers must tell the two kinds apart
        /// before they read the configuration.
        /// </summary>
        public static IAutoConfigurationResult CreateFailureResult(string error)
        {
            return new AutoConfigurationResult
            {
                CorrectFirstAttempt = false,
                ErrorMessage = error
            };
        }
    }
}
