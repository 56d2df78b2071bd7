/*
 * Adds the core logging registrations to an Autofac builder and returns the same builder so calls
 * can chain.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Diagnostics.Logging;

namespace Obrabex.Libraries.Core.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddCore(this ContainerBuilder builder)
        {
            // Because of SingleInstance, this lambda runs once, on first resolve, so an
            // ITraceFactory must be registered by then.
            builder.Register(b => b.Resolve<ITraceFactory>().Create<CoreEventIds>("Obrabex.Libraries.Core"))
                .As<ITraceSource<CoreEventIds>>()
                .SingleInstance();

            return builder;
        }
    }
}
