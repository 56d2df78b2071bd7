using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.DemProcessor.Extensions.DependencyInjection;

namespace Obrabex.Libraries.DemProcessor
{
    /// <summary>
    /// Picked up through IObrabexDiscoverable so the container wires the DEM processor services
    /// without an explicit call.
    /// </summary>
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddDemProcessor();
        }
    }
}
