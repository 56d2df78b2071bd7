/*
 * Carries the protected refresh token handed to success callbacks.
 */
using Obrabex.Common.Crypto;

#pragma warning disable CS1591
namespace Obrabex.ControlLibraries.Authentication.Models
{
    public sealed class SuccessModel
    {
        public Secret RefreshToken { get; set; }
    }
}
