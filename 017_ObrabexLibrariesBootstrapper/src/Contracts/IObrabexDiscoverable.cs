/*
 * Implemented by classes that DependencyLoader instantiates to add their registrations.
 */
using Autofac;

namespace Obrabex.Libraries.Bootstrapper.Contracts;

public interface IObrabexDiscoverable
{
    void Register(ContainerBuilder builder);
}
