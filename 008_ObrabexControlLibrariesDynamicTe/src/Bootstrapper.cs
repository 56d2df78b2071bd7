/*
 * Registers this library's text lookup services into the Autofac container builder passed in by
 * the caller.
 */
using Autofac;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.Libraries.Bootstrapper.Contracts;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddDynamicTextControl();
        }
    }
}
