/*
 * Returns the session's threat protection policy from Policies() on every call. Unlike
 * RequireRbpSuppression it has no null guards, so a null session or policies object throws here.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireThreatProtectionPolicy : IRequireThreatProtectionPolicy
    {
        private readonly IEsiSession _esiSession;

        public RequireThreatProtectionPolicy(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public ThreatProtection ProvideThreatProtection()
        {
            return _esiSession.Policies().GetThreatProtectionPolicy();
        }
    }
}
