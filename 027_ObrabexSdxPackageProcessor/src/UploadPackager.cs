using System;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.PackageProcessor.Internal;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
    /// <summary>
    /// This packager is responsible for creating upload mechanism packages
    /// </summary>
    internal class UploadPackager : BasePackager
    {
        private readonly IPackagerServices _packagerServices;
        private readonly IEsiSession _session;

        /// <summary>
        /// Initializes a new instance of the UploadPackager class with the
        /// specified package information and DEM configuration.
        /// </summary>
        /// <param name="packagerServices">Implementation of services to perform service operations.</param>
        /// <param name="demMechanism">DEM configuration.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        /// <exception cref="ArgumentNullException">
        /// demMechanism is null.
        /// </exception>
        public UploadPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism, IEsiSession session)
            : base(packagerServices, demMechanism)
        {
            this._packagerServices = packagerServices;
            this._session = session;
        }

        /// <summary>
        /// A missing container path defaults to the shared temp folder, named after the media label
        /// or "secure" when there is no label.
        /// </summary>
        protected override void preProcess(IPackageInfo info, IPackagerProgress progress)
        {
            if (string.IsNullOrEmpty(info.ContainerFile))
            {
                info.ContainerFile = GetTempContainerFilename(info.Contents.MediaLabel ?? "secure");
            }

            base.preProcess(info, progress);
        }

        /// <summary>
        /// Calls the server to package and log the package.
        /// </summary>
        /// <remarks>
        /// Package and log policy will either package and upload items and log the details,
        /// or log only.  This class is used only to log the policy details because by the
        /// time this is called, the file has already been packaged.
        /// This class is also used when reprocessing policies.  The reprocessor obtains a
        /// package count from the logging, which requires a second server access call.  This
        /// method is called only once even in this special case, returning the existing count.
        /// </remarks>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        /// <exception cref="UnauthorizedAccessException">Access denied in an access or policy relayed operation.</exception>
        /// <exception cref="DuplicateTransactionNameException">Duplicate subject text when duplicate is disallowed.</exception>
        /// <exception cref="LoginException">The current user is not logged in.</exception>
        protected override void onPostProcess(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            // Cancellation is not honored here; the return value is ignored.
            progress?.UpdateProgress(PackageState.Finalizing, null, null);

            // No need to register, because the server will register when PerformCentralUploadAsDefendant is called

            var policy = this.DataExchangeMechanism.Configuration as ServerUpload_DEMConfiguration;

            // The cast yields null for any other configuration type, and the next line then
            // throws; this packager assumes a server-upload DEM.
            packageInfo.UpdateContents(policy.IsMediasetUploadEnabled);

            // Uses the session given to the constructor rather than the session passed to this
            // method.
            var user = _session.Policies().UserAccountInfo;

            var uploadTemplateExpander = new UploadTemplateExpander()
            {
                MediaId = packageInfo.MediaId.MediaGuid,
                MediaLabel = packageInfo.Contents.MediaLabel,
                SwitchId = user.UserPrincipalName,
                UserId = user.UserId,
            };

            // The download URL is expanded from the same upload location template that is used for
            // the upload below.
            packageInfo.Properties.DownloadUrl = uploadTemplateExpander.GetDownloadUrl(policy.UploadLocation);

            PackageUploadInfo uploadInfo = new PackageUploadInfo
            {
                DataExchangeMechanism = this.DataExchangeMechanism,
                Location = policy.UploadLocation,
                ContainerFile = packageInfo.ContainerFile,
                Parts = packageInfo.UploadParts
            };

            // The upload uses the container file and the parts computed during writeContainer, so
            // that step must have run first.
            _packagerServices.StartUpload(packageInfo.GetMediaInfo(), uploadInfo);
        }
    }
}
