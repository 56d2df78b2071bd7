using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;

namespace Obrabex.Libraries.SwitchPackager.Pipelines.Validators
{
    /// <summary>
    /// Send Validator Interface
    /// </summary>
    public interface ISendValidator
    {
        /// <summary>
        /// Validates the specified mail item.
        /// </summary>
        /// <param name="mailItem">The mail item.</param>
        /// <returns>ValidationResult.Successful or ValidationResult.RequiredResolutionFailed</returns>
        Result<ValidationResult> Validate(IPipelineMailItem mailItem);
    }
}
