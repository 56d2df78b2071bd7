/*
 * Discovery entry point that registers this library's authentication services on an Autofac
 * ContainerBuilder through AddAuthentication.
 */
using Autofac;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.Libraries.Bootstrapper.Contracts;

namespace Obrabex.ControlLibraries.Authentication
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddAuthentication();
        }
    }
}
