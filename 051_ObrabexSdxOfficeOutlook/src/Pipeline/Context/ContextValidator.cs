/*
 * Runs each registered send validator in turn on the mail item and stops at the first one that
 * fails or asks to cancel or send anonymously. When none does, the result tells the pipeline to
 * send normally.
 */
using System.Runtime.CompilerServices;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal sealed class ContextValidator : IContextValidator
    {
        private readonly ISendValidators _sendValidators;

        public ContextValidator(ISendValidators sendValidators)
        {
            _sendValidators = sendValidators;
        }

        public Result<ValidationResult> ValidateForSend(IPipelineMailItem mailItem)
        {
            foreach (var validator in _sendValidators)
            {
                // Bind maps a successful result that neither cancels nor sends anonymously to
                // null, so the check below skips it and the loop moves to the next validator.
                var result = validator.Validate(mailItem as ISdxItemWrapperAbstraction)
                    .Bind(r => (r.IsCancelled || r.SendAnonymously) ? r : null);

                if (result.IsSuccess && result.Value is not null || result.IsFailure)
                {
                    return result;
                }
            }

            return ValidationResult.PipelineSend;
        }
    }
}
