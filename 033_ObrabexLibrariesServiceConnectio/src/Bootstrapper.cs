/*
 * Registers the service connection components with the Autofac container builder when the
 * bootstrapper is discovered.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.ServiceConnections.Extensions.DependencyInjection;

namespace Obrabex.Libraries.ServiceConnections;
public class Bootstrapper : IObrabexDiscoverable
{
    public void Register(ContainerBuilder builder) => builder.AddServiceConnections();
}
