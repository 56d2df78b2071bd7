/*
 * Base for send validators: Validate adapts a pipeline mail item to the Outlook wrapper type and
 * hands it to ValidateForSend, which concrete subclasses implement to return PipelineSend or
 * Cancelled.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal abstract class SendValidator : ISendValidator
    {
        protected abstract Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction);

        public Result<ValidationResult> Validate(IPipelineMailItem mailItem)
        {
            // The "as" cast passes null to ValidateForSend when the item is not an
            // ISdxItemWrapperAbstraction.
            return ValidateForSend(mailItem as ISdxItemWrapperAbstraction);
        }
    }
}
