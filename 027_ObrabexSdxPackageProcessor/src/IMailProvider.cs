using CommonServiceLocator;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
    /// <summary>
    /// Indicates that a service requires some degree of mail provider integration.
    /// </summary>
    public interface IMailProvider
    {
        /// <summary>
        /// Invokes the default mail provider to create the resulting message.  This is an asynchronous operation.
        /// </summary>
        /// <param name="mediaId">Message identifier.</param>
        /// <param name="recipientInfo">Recipients of the mail message.</param>
        /// <param name="bcc">Person to be put on blind carbon copy.</param>
        /// <param name="subject">Text of subject line.</param>
        /// <param name="htmlBody">Text of message body as html.</param>
        /// <param name="plainBody">Text of message body as plain text.</param>
        /// <param name="attachmentPath">File to attach to email message.</param>
        void CreateMessage(
            MediaId mediaId,
            RecipientInfo[] recipientInfo,
            string bcc,
            string subject,
            string htmlBody,
            string plainBody,
            string attachmentPath);

        /// <summary>
        /// Checks to see whether an IMailProvider instance is available
        /// to <see cref="ServiceLocator">ServiceLocator</see>.
        /// </summary>
        /// <returns>
        /// true if a mail provider provider instance exists; otherwise, false.
        /// </returns>
        bool IsInstalled();
    }
}
