using System;
using System.IO;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    /// <summary>
    /// A packager for packaging a container for email attachment exchange.
    /// </summary>
    public class EmailAttachmentPackager : BasePackager
    {
        public EmailAttachmentPackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) : base(packagerServices, demMechanism) { }

        protected override void preProcess(IPackageInfo info, IPackagerProgress progress)
        {
            // Without a caller-supplied name, a temporary one derived from the media label is
            // used.
            if (string.IsNullOrEmpty(info.ContainerFile))
                info.ContainerFile = GetTempContainerFilename(info.Contents.MediaLabel);

            // Only the file name gets the Email-Att- prefix and the directory stays, e.g.
            // C:\Temp\a.sdx becomes C:\Temp\Email-Att-a.sdx. A caller-supplied name is renamed
            // too. This runs before base.preProcess so the base works on the renamed path.
            info.ContainerFile = Path.Combine(Path.GetDirectoryName(info.ContainerFile), "Email-Att-" + Path.GetFileName(info.ContainerFile));

            // finish processing via the base class
            base.preProcess(info, progress);
        }

        /// <summary>
        /// Method run after data encryption has completed. After performing the following the session will be closed.
        /// Creates the mail message with the container file attached.
        /// </summary>
        /// <param name="packageInfo">Package information</param>
        /// <param name="progress">Progress indicator</param>
        /// <param name="session">The current session</param>
        protected override void onPostProcess( IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            DemTextParameters demText = DemText.GetDemText(packageInfo, session.Policies().GetDemPolicy(), session.Policies().UserAccountInfo);
            // A null recipient list is passed on as an empty array.
            BasePackager.Locator.GetInstance<IMailProvider>().CreateMessage(
                packageInfo.MediaId,
                packageInfo.Properties.RecipientList ?? new RecipientInfo[] { },
                demText.Bcc,
                demText.Subject,
                demText.HtmlMessage,
                demText.PlainTextMessage,
                packageInfo.ContainerFile);

            // For Outlook the attached container file is kept. For any other application it is
            // deleted once the message has been created.
            if (packageInfo.Application != DEMApplication.Outlook)
            {
                DeleteContainerFile(packageInfo.ContainerFile);
            }

            // complete the base class work for a file container package
            base.onPostProcess(packageInfo, progress, session);
        }
    }
}
