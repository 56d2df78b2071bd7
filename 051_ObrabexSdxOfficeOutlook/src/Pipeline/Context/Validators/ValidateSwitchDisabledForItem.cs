/*
 * Routes any item whose SwitchDisabledForItem flag is set to AnonymousSend, logging a trace code
 * first; unflagged items continue down the pipeline.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateSwitchDisabledForItem : SendValidator
    {
        private readonly ITraceSource<SwitchPackagerTraceCodes> _tracer;

        public ValidateSwitchDisabledForItem(ITraceSource<SwitchPackagerTraceCodes> tracer)
        {
            _tracer = tracer;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // Among others, ConfirmUserIsSignedIn and ValidateLoggedOffCanSendAnonymously set this
            // flag on the item when they return AnonymousSend.
            if (wrapperAbstraction.SwitchDisabledForItem)
            {
                _tracer.Trace(SwitchPackagerTraceCodes.SwitchDisabledForItem);
                return ValidationResult.AnonymousSend;
            }

            return ValidationResult.PipelineSend;
        }
    }
}
