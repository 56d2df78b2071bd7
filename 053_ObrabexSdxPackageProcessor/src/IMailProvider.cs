/*
 * Mail client abstraction; EmailAttachmentPackager calls CreateMessage with the container file as
 * the attachment path.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor {
	public interface IMailProvider {
		void CreateMessage( MediaId mediaId, RecipientInfo[] recipientInfo, string bcc, string subject, string htmlBody, string plainBody, string attachmentPath );
		bool IsInstalled();
	}
}
