using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys;

/// <summary>
///     Provider for resiliency keys.
/// </summary>
public interface IResiliencyKeysProvider
{
    /// <summary>
    ///     Gets the expected resiliency keys for the given office version and registry view.
    /// </summary>
    /// <param name="officeVersion">Office version.</param>
    /// <param name="regView">Registry view.</param>
    /// <returns>Expected resiliency keys.</returns>
    ResiliencyKey[] GetExpectedResiliencyKeys(
        OfficeVersion officeVersion,
        RegView regView);

    /// <summary>
    ///     Gets the actual resiliency key.
    /// </summary>
    /// <param name="regView">Registry view.</param>
    /// <param name="location">Location of key.</param>
    /// <param name="name">Name of key.</param>
    /// <returns>Actual resiliency key.</returns>
    Result<Maybe<ResiliencyKey>> GetActualResiliencyKey(
        RegView regView,
        ResiliencyKeyLocation location,
        string name);
}
