using System;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Optional;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Context
{
    /// <summary>
    /// Mail Compose Context Interface
    /// </summary>
    public interface IMailComposeContext: IDisposable
    {
        /// <summary>
        /// Gets the mail item.
        /// </summary>
        /// <value>
        /// The mail item.
        /// </value>
        IPipelineMailItem MailItem { get; }

        /// <summary>
        /// Performs the DLP.
        /// </summary>
        void PerformDlpGui();

        /// <summary>
        /// Performs the DLP Background.
        /// </summary>
        /// <returns>SuccessResult or CancelResult </returns>
        Option<SuccessResult, CancelResult> PerformDlpBackground();

        /// <summary>
        /// Sends the mail.
        /// </summary>
        /// <returns>SuccessResult or CancelResult </returns>
        Option<SuccessResult, CancelResult> SendMail();

        /// <summary>
        /// Adds the attachment.
        /// </summary>
        /// <param name="attachmentWrapperAbstraction">The attachment wrapper abstraction.</param>
        void AddAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction);

        /// <summary>
        /// Removes the attachment.
        /// </summary>
        /// <param name="attachmentWrapperAbstraction">The attachment wrapper abstraction.</param>
        void RemoveAttachment(ISdxAttachmentWrapperAbstraction attachmentWrapperAbstraction);

        /// <summary>
        /// Withes the mail item.
        /// </summary>
        /// <param name="mailItem">The mail item.</param>
        /// <returns>
        /// The with Mail item
        /// </returns>
        IMailComposeContext WithMailItem(IPipelineMailItem mailItem);

        /// <summary>
        /// Withes the dialog parent.
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <returns></returns>
        IMailComposeContext WithDialogParent(IntPtr hWnd);

        /// <summary>
        /// Withes the final attachments.
        /// </summary>
        /// <param name="attachments">The attachments.</param>
        /// <returns></returns>
        IMailComposeContext WithFinalAttachments(ISdxAttachmentWrapperAbstraction[] attachments);

        /// <summary>
        /// Validates for send.
        /// </summary>
        /// <returns>
        /// ValidationResult.Succesful or ValidationResult.RequiredResolutionFailed.
        /// </returns>
        Result<ValidationResult> ValidateForSend();

        /// <summary>
        /// Gets the mail composition container.
        /// </summary>
        /// <value>
        /// The mail composition container.
        /// </value>
        IMailCompositionContainer MailCompositionContainer { get; }
    }
}
