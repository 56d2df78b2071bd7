using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Validators
{
    /// <summary>
    /// Context Validator Interface
    /// </summary>
    public interface IContextValidator
    {
        /// <summary>
        /// Validates for send.
        /// </summary>
        /// <param name="mailItem">The mail item.</param>
        /// <returns>
        /// ValidationResult.Succesful or ValidationResult.RequiredResolutionFailed
        /// </returns>
        Result<ValidationResult> ValidateForSend(IPipelineMailItem mailItem);
    }
}
