/*
 * Base for discoverable trace definitions: subclasses supply an event type and source name, and
 * Register adds a container singleton built by ITraceFactory.
 */
namespace Obrabex.Libraries.Diagnostics.Contracts;

using Autofac;
using Obrabex.Common.Diagnostics;
using Logging;

public abstract class DoLogging : IDoTrace
{
    public void Register<T>(ContainerBuilder containerBuilder) where T : struct
    {
        containerBuilder
            .Register(b => b.Resolve<ITraceFactory>().Create<T>(SourceName))
            .As<ITraceSource<T>>().SingleInstance();
    }

    public abstract Type OfType { get; }

    public abstract string SourceName { get; }
}
