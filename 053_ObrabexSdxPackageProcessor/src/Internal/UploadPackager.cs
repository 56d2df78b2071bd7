/*
 * Writes the container to a temp file and starts an upload in place of the base registration:
 * onPostProcess reports Finalizing, refreshes the contents, builds the download URL from the
 * current user, and passes the media info, the container file and the upload parts from hashing to
 * StartUpload.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.PackageProcessor.Diagnostics;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class UploadPackager : BasePackager {

		private readonly IPackagerServices _packagerServices;
		private readonly IEsiSession _session;

		public UploadPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism, IEsiSession session) : base(packagerServices, demMechanism) {
			this._packagerServices = packagerServices;
			this._session = session;
		}

		protected override void preProcess(PackageInfo info, IPackagerProgress progress) {

			if (string.IsNullOrEmpty(info.ContainerFile)) {
				// A null MediaLabel falls back to "secure", giving <temp>\switch\secure.
				info.ContainerFile = GetTempContainerFilename(info.Contents.MediaLabel ?? "secure");
			}

			base.preProcess(info, progress);
		}

		protected override void onPostProcess(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) {
			progress?.UpdateProgress(PackageState.Finalizing, null, null);
			// Expects a ServerUpload_DEMConfiguration; its upload location feeds both the download
			// URL and the upload info.
			var demOptions = this.DataExchangeMechanism.Configuration as ServerUpload_DEMConfiguration;

			packageInfo.UpdateContents(demOptions.IsMediasetUploadEnabled);

			// User info comes from the session given to the constructor, not from the session
			// parameter.
			var ui = _session.Policies().GetUserAccountInfo();

			//pass the CURRENT userId and name (updated for auth) so we can save it outside the container
			var te = new UploadTemplateExpander() {
				MediaId = packageInfo.MediaId.MediaGuid,
				MediaLabel = packageInfo.Contents.MediaLabel,
				SwitchId = ui.UserPrincipalName,
				UserId = ui.UserId
			};
			packageInfo.Properties.DownloadUrl = te.GetDownloadUrl(demOptions.UploadLocation);

			var setInfo = new PackageUploadInfo() {
				DataExchangeMechanism = this.DataExchangeMechanism,
				Location = demOptions.UploadLocation,
				ContainerFile = packageInfo.ContainerFile,
				Parts = packageInfo.UploadParts
			};

			_packagerServices.StartUpload(packageInfo.GetMediaInfo(), setInfo);
		}
	}
}
