using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.ProtectionAbstraction.Extensions.DependencyInjection;

namespace Obrabex.Libraries.ProtectionAbstraction
{
    /// <summary>
    /// Discovered through IObrabexDiscoverable so the protection services get registered without a
    /// manual call.
    /// </summary>
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddProtectionAbstraction();
        }
    }
}
