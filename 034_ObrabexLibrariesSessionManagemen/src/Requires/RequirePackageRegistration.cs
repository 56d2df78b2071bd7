/*
 * Registers a package with the session's service connection, forwarding the DEM type, id,
 * properties and contents unchanged and returning the resulting media information.
 */
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequirePackageRegistration : IRequirePackageRegistration
    {
        private readonly IEsiSession _esiSession;

        public RequirePackageRegistration(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }

        public MediaInfo RegisterPackage(DEMType demType, MediaId mediaId, MediaProperties mediaProperties, Secret key, MediaContents mediaContents)
        {
            // The key is not passed to Register as it is; a new SecretSerializerProtected is
            // created around it on every call.
            return _esiSession.Services().Register(demType, mediaId, mediaProperties, new SecretSerializerProtected(key), mediaContents);
        }
    }
}
