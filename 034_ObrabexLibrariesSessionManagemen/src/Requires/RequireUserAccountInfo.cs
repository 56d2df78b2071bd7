/*
 * Exposes the UserAccountInfo held by the session's policies, reading it through Policies() on
 * every access, with no null handling.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireUserAccountInfo : IRequireUserAccountInfo
    {
        private readonly IEsiSession _esiSession;

        public RequireUserAccountInfo(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public UserAccountInfo UserAccountInfo => _esiSession.Policies().UserAccountInfo;
    }
}
