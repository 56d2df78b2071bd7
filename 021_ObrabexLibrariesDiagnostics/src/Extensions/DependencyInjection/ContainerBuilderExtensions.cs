/*
 * Registers one shared TraceFactory and one TimedTrace built from it with a source named after
 * this library, then returns the builder for chaining.
 */
namespace Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;

using Autofac;
using Logging;

public static class ContainerBuilderExtensions
{
    public static ContainerBuilder AddDiagnostics(this ContainerBuilder builder)
    {
        builder
            .RegisterType<TraceFactory>()
            .As<ITraceFactory>()
            .SingleInstance();
        builder
            .Register(b => new TimedTrace(b.Resolve<ITraceFactory>().Create<TimedTraceEvents>("Obrabex.Libraries.Diagnostics")))
            .As<ITimedTrace>()
            .SingleInstance();
        return builder;
    }
}
