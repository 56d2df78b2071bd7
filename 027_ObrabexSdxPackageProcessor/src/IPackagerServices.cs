using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Libraries.SessionTasks;

namespace Obrabex.Sdx.PackageProcessor
{
    /// <summary>
    /// This interface is used for when the MessagePackager needs to make dependent service calls that could
    /// otherwise depend on more specific classes.  Such classes will be use to provide an implementation of the
    /// class.  It also supports testability.
    /// </summary>
    public interface IPackagerServices
    {
        /// <summary>
        /// This obtains a media id for the packaging process.  This need not be from the server.  It may be generated locally.
        /// </summary>
        /// <returns>MediaID.</returns>
        MediaId GetMediaId();

        /// <summary>
        /// This obtains the encryption key used to encrypt the container.  This may require a call to the server.
        /// </summary>
        /// <param name="keyIdentifier">Key identifier.</param>
        /// <param name="algorithm">Specifies the encryption key algorithm.</param>
        /// <returns>Key to use for encrypting a container.</returns>
        Secret GetEncryptionKey(KeyIdentifier keyIdentifier, EncryptionAlgorithm algorithm);

        /// <summary>
        /// This accesses the package from the network.
        /// </summary>
        /// <param name="request">Specifies the resource being requested.</param>
        /// <param name="anonymousAccess">Specifies anonymous access.</param>
        /// <returns>Media access info.</returns>
        MediaAccessInfo AccessPackage(MediaAccessRequest request, bool anonymousAccess);

        /// <summary>
        /// Gets the URL of the Sent Items web page.  This is
        /// created using the user name and the org name in the registry.
        /// </summary>
        /// <returns>URL of the Send Items web page for the logged in user.</returns>
        string GetSentPackagesUrl();

        /// <summary>
        /// This registers the package with the registry on the service.
        /// </summary>
        /// <param name="mediaId">Referenced by the package.</param>
        /// <param name="mediaInfo">Describes the media.</param>
        void Register(MediaId mediaId, MediaInfo mediaInfo);
        /// <summary>
        /// Not called by the packagers in this set of files.
        /// </summary>
        void SendAccessRequest(MediaId mediaId, string message, bool notify);

        /// <summary>
        /// This starts the upload operation, returning a tracking reference.
        /// </summary>
        /// <param name="mediaInfo">Describes the media and its attributes.</param>
        /// <param name="uploadInfo">Defines the upload configuration.</param>
        void StartUpload(MediaInfo mediaInfo, PackageUploadInfo uploadInfo);
    }
}
