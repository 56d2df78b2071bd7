/*
 * Registers the configuration library's services with an Autofac container builder: the setting
 * factory, group factories wrapped in a logging decorator, the store accessor, both registry
 * accessors, every setting store in this assembly and the store collection. Each policy group is
 * then registered through RegisterConfigurationGroup, which pairs a provider with a registration
 * that resolves the group factory and returns its Get result. A caller resolving a group interface
 * such as IEmailReadSettings gets the decorated group factory, and that factory supplies the group
 * value. The trace source is one shared instance, and the providers are shared per lifetime scope.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Configuration.Internals;
using Obrabex.Libraries.Configuration.Internals.Providers;
using Obrabex.Libraries.Configuration.Internals.Registry;
using Obrabex.Libraries.Configuration.Logging;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddConfiguration(this ContainerBuilder builder)
        {
            builder.RegisterType<ConfigurationSettingFactory>().As<IConfigurationSettingFactory>();
            builder.RegisterGeneric(typeof(ConfigurationGroupFactory<>)).As(typeof(IConfigurationGroupFactory<>));
            // Every resolved IConfigurationGroupFactory<T> is wrapped by
            // LoggingConfigurationGroupFactory<T>, so callers receive the logging decorator around
            // ConfigurationGroupFactory<T> rather than the bare factory.
            builder.RegisterGenericDecorator(typeof(LoggingConfigurationGroupFactory<>), typeof(IConfigurationGroupFactory<>));
            builder.RegisterType<ConfigurationSettingStoreAccessor>().As<IConfigurationSettingStoreAccessor>();
            builder.RegisterType<EsiCurrentUserRegistryAccessor>().As<IEsiRegistryAccessor<ICurrentUserSettings>>();
            builder.RegisterType<EsiLocalMachineRegistryAccessor>().As<IEsiRegistryAccessor<ILocalMachineSettings>>();
            // Scans this assembly for every type assignable to IConfigurationSettingStore, so a
            // new store class is registered without an explicit line; all of them are exposed
            // under the one interface and can be resolved together as an enumerable.
            builder.RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly).AssignableTo(typeof(IConfigurationSettingStore)).As<IConfigurationSettingStore>();
            builder.RegisterType<ConfigurationSettingStoresCollection>().As<IConfigurationSettingStoresCollection>();

            // The trace source is created once from the resolved ITraceFactory and then shared for
            // the container's life.
            builder.Register(b => b.Resolve<ITraceFactory>().Create<ConfigurationEventIds>("Obrabex.Libraries.Configuration")).As<ITraceSource<ConfigurationEventIds>>().SingleInstance();

            return builder
                .RegisterConfigurationGroup<ICategorySettings, CategorySettings, CategorySettingsProvider>()
                .RegisterConfigurationGroup<IDlpSettings, DlpSettings, DlpSettingsProvider>()
                .RegisterConfigurationGroup<IEmailReadSettings, EmailReadSettings, EmailReadSettingsProvider>()
                .RegisterConfigurationGroup<IEmailSendSettings, EmailSendSettings, EmailSendSettingsProvider>()
                .RegisterConfigurationGroup<IExpansionSettings, ExpansionSettings, ExpansionSettingsProvider>()
                .RegisterConfigurationGroup<IGatewaySettings, GatewaySettings, GatewaySettingsProvider>()
                .RegisterConfigurationGroup<ILftSettings, LftSettings, LftSettingsProvider>()
                .RegisterConfigurationGroup<ILoggingSettings, LoggingSettings, LoggingSettingsProvider>()
                .RegisterConfigurationGroup<IOutlookSettings, OutlookSettings, OutlookSettingsProvider>()
                .RegisterConfigurationGroup<IPreventSettings, PreventSettings, PreventSettingsProvider>()
                .RegisterConfigurationGroup<IProtectSettings, ProtectSettings, ProtectSettingsProvider>()
                .RegisterConfigurationGroup<IRibbonSettings, RibbonSettings, RibbonSettingsProvider>();
        }

        /// <summary>
        /// The constraints tie the three types together: the implementation must be both a
        /// configuration group and the public service interface, and the provider must build that
        /// implementation.
        /// </summary>
        private static ContainerBuilder RegisterConfigurationGroup<TConfigurationGroupService, TConfigurationGroupImpl, TConfigurationGroupProvider>(this ContainerBuilder builder)
            where TConfigurationGroupImpl : IConfigurationGroup, TConfigurationGroupService
            where TConfigurationGroupProvider : IConfigurationGroupProvider<TConfigurationGroupImpl>
        {
            // The provider is shared within a lifetime scope.
            builder.RegisterType<TConfigurationGroupProvider>().As<IConfigurationGroupProvider<TConfigurationGroupImpl>>().InstancePerLifetimeScope();
            // No lifetime is set, so Autofac's default calls the group factory's Get again on each
            // resolution; exposing the result as IConfigurationGroup as well lets an enumerable of
            // IConfigurationGroup yield every registered group.
            builder.Register(x => x.Resolve<IConfigurationGroupFactory<TConfigurationGroupImpl>>().Get()).As<TConfigurationGroupService>().As<IConfigurationGroup>();

            return builder;
        }
    }
}
