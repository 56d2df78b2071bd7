/*
 * Server-side operations the packagers depend on: allocating a MediaId, fetching the encryption
 * key for a media GUID, registering a package or starting its upload, access requests and reply or
 * compose URLs.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.Sdx.PackageProcessor {
	public interface IPackagerServices {
		MediaId GetMediaId();

		Secret GetEncryptionKey( KeyIdentifier keyIdentifier, EncryptionAlgorithm algorithm );

		MediaAccessInfo AccessPackage( MediaAccessRequest request, bool anonymousAccess );

		string GetReplyUrl( string mediaLabel, MediaAccessInfo accessInfo, byte[] body, bool replyAll );

		string GetComposeUrl();
		string GetSentPackagesUrl();

		void Register( MediaId mediaId, MediaInfo mediaInfo );

		void SendAccessRequest( MediaId mediaId, string message, bool notify );

		void StartUpload( MediaInfo mediaInfo, PackageUploadInfo uploadInfo );
	}
}
