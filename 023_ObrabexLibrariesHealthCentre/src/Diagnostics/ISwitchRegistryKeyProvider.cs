using System.Collections.Generic;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

/// <summary>
///     Provider for Switch Registry Keys.
/// </summary>
public interface ISwitchRegistryKeyProvider
{
    /// <summary>
    ///     Gets the expected registry key data.
    /// </summary>
    /// <returns>Expected registry key data.</returns>
    IEnumerable<SwitchRegistryKeyData> GetExpectedKeys();

    /// <summary>
    ///     Gets the unexpected registry key data.
    /// </summary>
    /// <returns>Unexpected registry key data.</returns>
    IEnumerable<SwitchRegistryKeyData> GetUnexpectedKeys();
}
