/*
 * Declares a dependency that returns media information for a media id and the requested
 * components.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireMediaInformation
    {
        MediaInfo ProvideMediaInfo(MediaId mediaId, MediaInfoComponents mediaInfoComponents);
    }
}
