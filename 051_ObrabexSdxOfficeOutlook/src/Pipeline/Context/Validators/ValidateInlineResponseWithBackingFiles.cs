/*
 * Rejects an inline response that has any backing-file attachment, returning a fault instead of a
 * result; every other item continues down the pipeline.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Faults;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateInlineResponseWithBackingFiles : SendValidator
    {
        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            if (wrapperAbstraction.IsInlineResponse && wrapperAbstraction.AttachmentsViewModel.Attachments.Any(a => a.IsBackingFile()))
            {
                // The fault converts into the returned Result, so the caller gets a failure rather
                // than a ValidationResult.
                return new LargeFileTransferInlineResponseFault(FaultSource.Create());
            }
            return ValidationResult.PipelineSend;
        }
    }
}
