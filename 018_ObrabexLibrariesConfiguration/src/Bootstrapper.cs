/*
 * Register passes the Autofac ContainerBuilder to the AddConfiguration extension and does nothing
 * else, so any registration change belongs in that extension.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using static Obrabex.Libraries.Configuration.Extensions.DependencyInjection.ContainerBuilderExtensions;

namespace Obrabex.Libraries.Configuration
{
    public sealed class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddConfiguration();
        }
    }
}
