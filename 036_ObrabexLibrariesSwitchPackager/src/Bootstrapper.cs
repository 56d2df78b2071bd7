/*
 * Provides a discoverable registration hook that adds the switch packager's services to an Autofac
 * ContainerBuilder through the AddSwitchPackager extension.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.SwitchPackager.Extensions.DependencyInjection;

namespace Obrabex.Libraries.SwitchPackager
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddSwitchPackager();
        }
    }
}
