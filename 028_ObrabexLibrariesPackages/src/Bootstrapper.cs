/*
 * Registers the package services into an Autofac builder, via the AddPackages extension, when the
 * discoverable bootstrapper runs.
 */
using Autofac;

using Obrabex.Libraries.Packages.Extensions.DependencyInjection;

using IObrabexDiscoverable = Obrabex.Libraries.Bootstrapper.Contracts.IObrabexDiscoverable;

namespace Obrabex.Libraries.Packages;

public class Bootstrapper : IObrabexDiscoverable
{
    public void Register(ContainerBuilder builder) => builder.AddPackages();
}
