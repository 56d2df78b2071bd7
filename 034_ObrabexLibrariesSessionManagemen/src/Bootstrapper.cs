/*
 * Discoverable registration hook that adds the session-management dependencies to an Autofac
 * container builder when Register is called.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;

namespace Obrabex.Libraries.SessionManagement
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddSessionManagement();
        }
    }
}
