using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.ControlLibraries.Authentication.Services.Token;

namespace Obrabex.Libraries.SessionTasks
{
    /// <summary>
    /// Registers packages with the server
    /// </summary>
    public interface IPackageRegistration
    {
        /// <summary>
        /// Register a package
        /// </summary>
        /// <param name="mediaInfo">The media information</param>
        /// <param name="policy">The DEM policy</param>
        /// <param name="token">The user who the policy belongs to</param>
        /// <param name="sessionToken">The session token</param>
        void RegisterPackage(MediaInfo mediaInfo, DEMPolicy policy, UserToken token, Secret sessionToken);
    }
}
