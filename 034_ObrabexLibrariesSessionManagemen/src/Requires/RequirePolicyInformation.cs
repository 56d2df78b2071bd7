/*
 * Exposes the session's DEM policy as a property whose getter asks Policies() for it on every
 * read, so no value is kept here.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequirePolicyInformation : IRequirePolicyInformation
    {
        private readonly IEsiSession _esiSession;


        public RequirePolicyInformation(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public DEMPolicy DemPolicy => _esiSession.Policies().GetDemPolicy();
    }
}
