using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Provides the threat policy
    /// </summary>
    public interface IRequireThreatProtectionPolicy
    {
        /// <summary>
        /// Returns the threat protection policy that applies to the current session.
        /// </summary>
        ThreatProtection ProvideThreatProtection();
    }
}
