/*
 * Hooks this library into Autofac discovery: Register adds the machine-environment services to the
 * container builder through AddMachineEnvironments.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;

namespace Obrabex.Libraries.MachineEnvironments
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddMachineEnvironments();
        }
    }
}
