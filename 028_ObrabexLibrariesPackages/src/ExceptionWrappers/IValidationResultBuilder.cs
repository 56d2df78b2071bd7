/*
 * Final step of a builder chain that yields the access validation result.
 */
using Obrabex.Libraries.Packages.Models;

namespace Obrabex.Libraries.Packages.ExceptionWrappers
{
    public interface IValidationResultBuilder
    {
        ValidateAccessRequestResult Build();
    }
}
