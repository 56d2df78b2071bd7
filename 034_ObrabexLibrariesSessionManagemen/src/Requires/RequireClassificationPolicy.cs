/*
 * Returns the session's classification policy, asking Policies() for it on every call to
 * ProvideClassificationPolicy, so nothing is held in this object between calls.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireClassificationPolicy : IRequireClassificationPolicy
    {
        private readonly IEsiSession _esiSession;


        public RequireClassificationPolicy(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public ClassificationPolicy ProvideClassificationPolicy()
        {
            return _esiSession.Policies().GetClassificationPolicy();
        }
    }
}
