/*
 * Returns the session's settings policy, asking Policies() for it on every call to
 * ProvideSettingsPolicy; nothing is kept in this object between calls.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireSettingsPolicy : IRequireSettingsPolicy
    {
        private readonly IEsiSession _esiSession;

        public RequireSettingsPolicy(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public SettingsPolicy ProvideSettingsPolicy()
        {
            return _esiSession.Policies().GetSettingsPolicy();
        }
    }
}
