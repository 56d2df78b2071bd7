/*
 * Predefined failure kinds; the policy store reports Unknown for exceptions and MustChangePassword
 * when the update demands a password change.
 */
namespace Obrabex.Libraries.Policies.Models
{
    public static class PolicyFailureTypes
    {
        public static readonly PolicyFailureType Unknown = PolicyFailureType.Create("Unknown");
        public static readonly PolicyFailureType MustChangePassword = PolicyFailureType.Create("MustChangePassword");
        public static readonly PolicyFailureType AuthenticationFailed = PolicyFailureType.Create("AuthenticationFailed");
    }
}
