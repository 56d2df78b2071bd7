/*
 * Declares a dependency that turns a media access request into media access information.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireMediaAccessInformation
    {
        MediaAccessInfo ProvideMediaAccessInfo(MediaAccessRequest accessRequest);
    }
}
