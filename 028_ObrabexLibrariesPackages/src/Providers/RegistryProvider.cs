/*
 * Exposes InstallLocation from the registry's LocalMachineSwitch view and reads it again on each
 * access.
 */
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.Libraries.Packages.Providers;

internal sealed class RegistryProvider : IRegistryProvider
{
    private readonly IEsiRegistry _registry;
    public RegistryProvider(IEsiRegistry registry)
    {
        _registry = registry;
    }
    public string InstallLocation => _registry.LocalMachineSwitch().InstallLocation;
}
