/*
 * Carries the reason text for a failed validation or password change, filled from the exception
 * message.
 */
using Obrabex.ControlLibraries.Authentication.Contracts;

#pragma warning disable CS1591

namespace Obrabex.ControlLibraries.Authentication.Models
{
    public sealed class FailureModel
    {
        public string Reason { get; set; }
    }
}
