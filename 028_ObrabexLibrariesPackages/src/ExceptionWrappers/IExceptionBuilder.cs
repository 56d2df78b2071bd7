/*
 * Turns an open-package result into a validation result builder, with separate online and offline
 * variants.
 */
using Obrabex.Libraries.Packages.Models;

namespace Obrabex.Libraries.Packages.ExceptionWrappers
{
    public interface IExceptionBuilder
    {
        IValidationResultBuilder FromReason(OpenPackageResult openPackageResult);
        IValidationResultBuilder FromReasonOffline(OpenPackageResult openPackageResult);
    }
}
