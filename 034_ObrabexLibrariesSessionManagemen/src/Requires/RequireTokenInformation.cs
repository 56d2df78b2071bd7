/*
 * Exposes the Upn value of the session's Query() result, read afresh each time the property is
 * accessed.
 */
using Obrabex.Libraries.SessionRequirements;


namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireTokenInformation : IRequireTokenInformation
    {
        private readonly IEsiSession _esiSession;


        public RequireTokenInformation(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        
        public string Upn => _esiSession.Query().Upn;
    }
}
