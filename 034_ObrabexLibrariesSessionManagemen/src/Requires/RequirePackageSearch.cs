/*
 * Runs a media search through the session's service connection. The query, the requested media
 * info components and the search flags are passed through unchanged, and the service's result is
 * returned as it is.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.Search;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequirePackageSearch : IRequirePackageSearch
    {
        private readonly IEsiSession _esiSession;

        public RequirePackageSearch(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public MediaSearchResult Search(Query query, MediaInfoComponents mediaInfoComponent, MediaSearchFlags mediaSearchFlag)
        {
            return _esiSession.Services().Search(query, mediaInfoComponent, mediaSearchFlag);
        }
    }
}
