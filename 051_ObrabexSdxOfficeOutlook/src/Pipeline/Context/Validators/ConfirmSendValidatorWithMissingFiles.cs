/*
 * Send validator that looks for backing-file attachments whose files no longer exist. If any are
 * missing, it lists their original locations in a warning; declining cancels the send, while
 * accepting removes those attachments and lets the send continue.
 */
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ConfirmSendValidatorWithMissingFiles : SendValidator
    {
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly IObrabexFileReader _obrabexFileReader;
        
        public ConfirmSendValidatorWithMissingFiles(
            IDialogMessageCoordinator dialogMessageCoordinator,
            IObrabexFileReader obrabexFileReader)
        {
            _dialogMessageCoordinator = dialogMessageCoordinator;
            _obrabexFileReader = obrabexFileReader;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // ToArray takes a snapshot, so the removal loop below walks a fixed array rather than
            // the live attachment list.
            var missingSafeFiles = wrapperAbstraction.AttachmentsViewModel.Attachments
                .Where(a => a.IsBackingFile())
                .Where(a => !a.Exists)
                .ToArray();

            if (missingSafeFiles.Any())
            {
                // The message parameter joins the locations, each followed by CRLF: files at A and
                // B give "A\r\nB\r\n". A false result from ShowWarning counts as the user
                // declining.
                if (!_dialogMessageCoordinator.ShowWarning(
                    _obrabexFileReader["LargeFileMissingTitle"],
                    _obrabexFileReader.ReplaceWithParameters(
                        "LargeFileMissingMessage",
                        missingSafeFiles
                            .Select(x => x.GetOriginalFileLocation())
                            .Aggregate(
                                string.Empty,
                                (current, m) => current + m + "\r\n"))))
                {
                    return ValidationResult.Cancelled;
                }

                // Reached only after the user accepts; the removed attachments are not sent.
                foreach (var attachment in missingSafeFiles)
                {
                    attachment.Remove();
                }
            }

            return ValidationResult.PipelineSend;
        }
    }
}
