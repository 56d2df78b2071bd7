/*
 * Creates the registry provider; DocumentViewerConfiguration calls this once, in its constructor.
 */
namespace Obrabex.Libraries.Packages.Providers
{
    public interface IRegistryProviderFactory
    {
        IRegistryProvider Create();
    }
}
