/*
 * Hands out registry providers that all share the one injected registry.
 */
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.Libraries.Packages.Providers;

internal sealed class RegistryProviderFactory : IRegistryProviderFactory
{
    private readonly IEsiRegistry _registry;
    public RegistryProviderFactory(IEsiRegistry registry)
    {
        _registry = registry;
    }
    /// <summary>
    /// Each call returns a new provider; none is cached.
    /// </summary>
    public IRegistryProvider Create()
    {
        return new RegistryProvider(_registry);
    }
}
