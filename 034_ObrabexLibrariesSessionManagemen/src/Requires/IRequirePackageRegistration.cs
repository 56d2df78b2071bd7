/*
 * Declares a dependency that registers a package from its DEM type, media id, properties, secret
 * key and contents, and returns the resulting media information.
 */
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequirePackageRegistration
    {
        MediaInfo RegisterPackage(
            DEMType demType,
            MediaId mediaId, 
            MediaProperties mediaProperties, 
            Secret key,
            MediaContents mediaContents);
    }
}
