using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Services
{
    /// <summary>
    /// Builds an Outlook mail from the given recipients, subject, HTML and plain bodies, and
    /// attachments.
    /// </summary>
    internal interface IOutlookMailProvider
    {
        /// <summary>
        /// Creates the message.
        /// </summary>
        /// <param name="recipientsTo">The TO recipients.</param>
        /// <param name="recipientsCc">The CC recipients.</param>
        /// <param name="subject">The email subject.</param>
        /// <param name="htmlBody">The email body in HTML format.</param>
        /// <param name="plainBody">The email body in plain text format.</param>
        /// <param name="isReply">Specifies whether the email is a reply.</param>
        /// <param name="attachments">The collection of attachments.</param>
        void CreateMessage(
            string[] recipientsTo,
            string[] recipientsCc,
            string subject,
            string htmlBody,
            string plainBody,
            bool isReply,
            IEnumerable<AttachmentInfo> attachments = null);
    }
}
