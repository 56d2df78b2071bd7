/*
 * Passes a media access request unchanged to the session's AccessMediaEx service call and returns
 * its result. Nothing is checked or cached, so errors and nulls come straight from the service.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireMediaAccessInformation : IRequireMediaAccessInformation
    {
        private readonly IEsiSession _esiSession;


        public RequireMediaAccessInformation(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public MediaAccessInfo ProvideMediaAccessInfo(MediaAccessRequest accessRequest)
        {
            return _esiSession.Services().AccessMediaEx(accessRequest);
        }
    }
}
