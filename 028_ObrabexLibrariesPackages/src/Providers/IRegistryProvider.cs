/*
 * Exposes the install location under which the document viewer is looked up.
 */
namespace Obrabex.Libraries.Packages.Providers
{
    public interface IRegistryProvider
    {
        string InstallLocation { get; }
    }
}
