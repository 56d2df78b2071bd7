/*
 * Looks up media information through the session's FindMedia service call. The id and components
 * arguments are passed unchanged, and the service's result is returned as it is, with no caching.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireMediaInformation : IRequireMediaInformation
    {
        private readonly IEsiSession _esiSession;

        public RequireMediaInformation(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public MediaInfo ProvideMediaInfo(MediaId mediaId, MediaInfoComponents mediaInfoComponents)
        {
            return _esiSession.Services().FindMedia(mediaId, mediaInfoComponents);
        }
    }
}
