/*
 * Packages content as an email attachment: the container is written under a file name prefixed
 * with Email-Att-, a mail message is then created with that file attached, the local file is
 * deleted unless the package is an Edit package, and the base step registers the package.
 */
using Obrabex.Sdx.Container;
using System.IO;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.PackageProcessor.Diagnostics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class EmailAttachmentPackager : BasePackager {

		public EmailAttachmentPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) : base(packagerServices, demMechanism) {
		
		}

		protected override void preProcess(PackageInfo info, IPackagerProgress progress) {

			if (string.IsNullOrEmpty(info.ContainerFile)) {
				info.ContainerFile = GetTempContainerFilename(info.Contents.MediaLabel);
			}

			// The prefix is applied to caller-supplied paths too, so C:\out\report becomes
			// C:\out\Email-Att-report.
			info.ContainerFile = Path.Combine(Path.GetDirectoryName(info.ContainerFile), string.Format( "Email-Att-" + Path.GetFileName( info.ContainerFile ) ));

			base.preProcess(info, progress);
		}

		protected override void onPostProcess(PackageInfo packageInfo, IPackagerProgress progress, Libraries.SessionManagement.IEsiSession session) {
			// A session is required here; its DEM policy and account info produce the subject,
			// bodies and Bcc.
			var demText = DemText.GetDemText(packageInfo.MediaId, packageInfo, session.Policies().GetDemPolicy(), session.Policies().GetUserAccountInfo() );

			var mailProvider = Locator.GetInstance<IMailProvider>();
			// A null recipient list is passed on as an empty array.
			mailProvider.CreateMessage(
				packageInfo.MediaId,
				packageInfo.Properties.RecipientList ?? new RecipientInfo[0],
				demText.Bcc,
				demText.Subject,
				demText.HtmlMessage,
				demText.PlainTextMessage,
				packageInfo.ContainerFile
			);

			//delete package, but only for non-edit packages - we've opened in email client
			if(packageInfo.Application != DEMApplication.Edit)
				DeleteContainerFile(packageInfo.ContainerFile);

			base.onPostProcess(packageInfo, progress, session);
		}
	}
}
