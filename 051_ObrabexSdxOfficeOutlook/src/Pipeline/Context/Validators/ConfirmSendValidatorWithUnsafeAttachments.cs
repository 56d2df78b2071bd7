/*
 * Send validator that asks for confirmation before sending when the item carries backing-file
 * attachments and at least one attachment is not safe for sending; refusing cancels, and otherwise
 * the send continues.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ConfirmSendValidatorWithUnsafeAttachments : SendValidator
    {
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly IObrabexFileReader _obrabexFileReader;
        
        public ConfirmSendValidatorWithUnsafeAttachments(
            IDialogMessageCoordinator dialogMessageCoordinator,
            IObrabexFileReader obrabexFileReader)
        {
            _dialogMessageCoordinator = dialogMessageCoordinator;
            _obrabexFileReader = obrabexFileReader;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // With no backing-file attachment, the safety check is skipped and the send goes
            // ahead.
            if (wrapperAbstraction.AttachmentsViewModel.Attachments.Any(x => x.IsBackingFile()))
            {
                // The safety test covers every attachment, not only backing files, and the &&
                // short-circuit means the dialog appears only when an unsafe one exists; the third
                // string labels the send button.
                if ((wrapperAbstraction.AttachmentsViewModel.Attachments.Any(x => !x.IsSafeForSending())) && !_dialogMessageCoordinator.ShowConfirmation(
                        _obrabexFileReader["UnsafeAttachmentSecurityWarningTitle"],
                        _obrabexFileReader["UnsafeAttachmentSecurityWarningMessage"],
                        _obrabexFileReader["DialogButtonSend"]))
                {
                    return ValidationResult.Cancelled;
                }
            }

            return ValidationResult.PipelineSend;
        }
    }
}
