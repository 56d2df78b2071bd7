/*
 * Supplies the switch registry key part of the diagnostics by taking the expected and unexpected
 * keys from the key provider, each list sorted by location.
 */
using System.Linq;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;

namespace Obrabex.Libraries.HealthCentre.Diagnostics.Internals.DiagnosticInformationProviders;

internal sealed class SwitchRegistryKeyInformationDataProvider
    : IDiagnosticInformationProvider<SwitchRegistryKeyInformationData>
{
    private readonly ISwitchRegistryKeyProvider _registryKeyProvider;

    public SwitchRegistryKeyInformationDataProvider(
        ISwitchRegistryKeyProvider registryKeyProvider)
    {
        _registryKeyProvider = registryKeyProvider;
    }

    /// <summary>
    /// The data object is returned directly as the result, so this provider itself never reports a
    /// failure. OrderBy is deferred and keeps the provider's order for keys with equal locations.
    /// </summary>
    public Result<SwitchRegistryKeyInformationData> GetData()
    {
        return new SwitchRegistryKeyInformationData(
            expectedItems: _registryKeyProvider
                .GetExpectedKeys()
                .OrderBy(x => x.Location),
            unexpectedItems: _registryKeyProvider
                .GetUnexpectedKeys()
                .OrderBy(x => x.Location));
    }
}
