using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.HealthCentre.Extensions.DependencyInjection;

namespace Obrabex.Libraries.HealthCentre
{
    /// <summary>
    /// Discovered at startup so the health centre services are registered with the container.
    /// </summary>
    public sealed class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddHealthCentre();
        }
    }
}
