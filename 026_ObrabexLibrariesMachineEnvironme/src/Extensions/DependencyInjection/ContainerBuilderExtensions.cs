/*
 * Registers the machine-environment services with Autofac, each as one shared instance, so
 * ServerEnvironment and ServiceConnectionFactory receive the same EsiServerConfiguration. That
 * configuration can only be built through its IEsiRegistry constructor, so IEsiRegistry must be in
 * the container, and the trace source needs an ITraceFactory there when first resolved.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.MachineEnvironments.ErrorCodes;

namespace Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddMachineEnvironments(this ContainerBuilder builder)
        {
            builder.RegisterType<EsiServerConfiguration>()
                   .As<IEsiServerConfiguration>()
                   .SingleInstance();

            builder.RegisterType<ServiceConnectionFactory>()
                   .As<IServiceConnectionFactory>()
                   .SingleInstance();

            builder.RegisterType<ServerEnvironment>()
                   .As<IServerEnvironment>()
                   .SingleInstance();

            // CacheStorage is registered three times under different names, giving three separate
            // singletons that consumers pick by name.
            builder.RegisterType<CacheStorage>()
                   .Named<ICacheStorage>("Policy")
                   .SingleInstance();

            builder.RegisterType<CacheStorage>()
                   .Named<ICacheStorage>("Keys")
                   .SingleInstance();

            // Only the Tasks store gets its TargetFolder and AlternativeFolder properties set at
            // resolve time.
            builder.RegisterType<CacheStorage>()
                   .Named<ICacheStorage>("Tasks")
                   .WithProperty("TargetFolder", "Tasks")
                   .WithProperty("AlternativeFolder", "LftTasks")
                   .SingleInstance();

            builder.RegisterType<CacheStreamFactory>()
                   .As<ICacheStreamFactory>()
                   .SingleInstance();

            builder.RegisterType<ClientConfiguration>()
                   .As<IClientConfiguration>()
                   .SingleInstance();

            builder.Register(b => b.Resolve<ITraceFactory>().Create<TraceCodes>("Obrabex.Libraries.MachineEnvironments"))
                   .As<ITraceSource<TraceCodes>>()
                   .SingleInstance();

            return builder;
        }
    }
}
