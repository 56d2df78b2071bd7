/*
 * Hooks ingestion into Autofac registration by forwarding the container builder to the
 * AddIngestion extension.
 */
namespace Obrabex.Libraries.Ingestion
{
    using Autofac;
    using Obrabex.Libraries.Bootstrapper.Contracts;
    using Extensions.DependencyInjection;

    public sealed class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddIngestion();
        }
    }
}
