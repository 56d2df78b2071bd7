/*
 * Blocks a signed-out user from sending an item that has any backing-file attachment, returning a
 * signed-out fault. Signed-in users, and items without backing files, continue down the pipeline.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Faults;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using System.Linq;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateUserSignedInWithBackingFiles : SendValidator
    {
        private readonly IRequireSessionStatus _sessionStatus;

        public ValidateUserSignedInWithBackingFiles(IRequireSessionStatus sessionStatus)
        {
            _sessionStatus = sessionStatus;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // One backing file is enough: a signed-out send with one backing file among ten
            // ordinary attachments fails.
            if (!_sessionStatus.IsSignedIn && wrapperAbstraction.AttachmentsViewModel.Attachments.Any(a => a.IsBackingFile()))
            {
                return new LargeFileTransferSignedOutFault(FaultSource.Create());
            }
            return ValidationResult.PipelineSend;
        }
    }
}
