/*
 * Registers this library's services with an Autofac container by handing the builder to AddCore.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.Core.Extensions.DependencyInjection;

namespace Obrabex.Libraries.Core
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddCore();
        }
    }
}
