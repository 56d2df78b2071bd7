using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys;

/// <summary>
///     Checker for resiliency keys.
/// </summary>
public interface IResiliencyKeysChecker
{
    /// <summary>
    ///     Checks whether all the resiliancy keys match expected values for a given registry view and office version.
    /// </summary>
    /// <param name="registryView">Registry view.</param>
    /// <param name="officeVersion">Office version.</param>
    /// <returns>Array of result indicating outcome from checking each resiliancy key.</returns>
    ResiliencyKeyResult[] CheckResiliencyKeys(
        RegView registryView,
        OfficeVersion officeVersion);
}
