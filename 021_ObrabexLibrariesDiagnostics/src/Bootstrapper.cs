/*
 * Adds the diagnostics services to the Autofac builder, then scans neighbouring library assemblies
 * for trace-source registrations.
 */
namespace Obrabex.Libraries.Diagnostics;

using Autofac;

using Obrabex.Libraries.Bootstrapper.Contracts;
using Extensions.DependencyInjection;

public class Bootstrapper : IObrabexDiscoverable
{
    public void Register(ContainerBuilder builder)
    {
        builder.AddDiagnostics();
        DependencyLoader.ScanAssemblies(builder);
    }
}
