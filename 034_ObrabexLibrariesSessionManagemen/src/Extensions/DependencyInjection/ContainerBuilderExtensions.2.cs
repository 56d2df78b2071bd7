/*
 * Registers the session-management services in an Autofac container. These are a MediatR mediator,
 * shared singletons for services, keys, tasks, policy storage and package registration, the
 * configuration that bundles them, the session built from it, and one service for each requirement
 * the session exposes. Nothing is built while registering: each lambda runs on first resolve, so
 * the order of these calls does not decide construction order. In Autofac's default behaviour, a
 * later registration of the same service replaces an earlier one.
 */
namespace Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection
{
    using Autofac;
    using Common.Diagnostics;
    using Obrabex.Libraries.MachineEnvironments.Cache;
    using Obrabex.Libraries.MachineEnvironments.Settings;
    using Obrabex.Libraries.Policies;
    using Obrabex.Libraries.SessionManagement.Analytics;
    using Obrabex.Libraries.SessionManagement.ErrorCodes;
    using Obrabex.Libraries.SessionTasks;
    using Obrabex.Libraries.TaskManager;
    using Libraries.Diagnostics.Logging;

    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Extension method to add the SessionManagement library to dependency injection.
        /// </summary>
        /// <param name="builder">
        /// The dependency injection container.
        /// </param>
        /// <returns>
        /// returns a <see cref="ContainerBuilder"/>.
        /// </returns>
        public static ContainerBuilder AddSessionManagement(this ContainerBuilder builder)
        {
            // The context handed to a registration lambda is valid only during that resolve, so a
            // lasting IComponentContext is resolved and captured instead. MediatR later calls the
            // returned delegate with a service type to get handlers from this container.
            builder.Register<MediatR.ServiceFactory>(
                context =>
                {
                    var componentContext = context.Resolve<IComponentContext>();
                    return antecedent => componentContext.Resolve(antecedent);
                });
            // No SingleInstance, so each resolve builds a new mediator; the singleton
            // EsiPolicyStore keeps the one it received first.
            builder.RegisterType<MediatR.Mediator>().As<MediatR.IMediator>();

            builder.RegisterType<Services>().As<IServices>().SingleInstance();
            builder.RegisterType<KeyConfig>().As<IKeyConfig>().SingleInstance();
            builder.RegisterType<SessionTaskExecutor>().As<ISessionTaskExecutor>().SingleInstance();

            // A single factory matters because it holds the category tracer cache and the last
            // audit options; separate instances would each rebuild their tracers.
            builder.RegisterType<AnalyticsFactory>().As<IAnalyticsFactory>().SingleInstance();

            /* Set up Task Storage. */
            builder.Register(b => new TaskStorage(b.ResolveNamed<ICacheStorage>("Tasks")))
                .As<IExtendTask>();

            // UserSettings.MaxUploads is read once, when ITaskManager is first resolved; as a
            // singleton, the task manager keeps the value passed at that point.
            builder.Register(b => new TaskManager(UserSettings.MaxUploads))
                .As<ITaskManager>().SingleInstance();

            /* Set up EsiSessionConfiguration */
            builder.Register(b => new EsiSessionConfiguration(
                    b.Resolve<ITraceSource<TraceCodes>>(),
                    b.Resolve<Obrabex.ControlLibraries.Authentication.IAuthenticationService>(),
                    b.Resolve<IEsiPolicyStore>(),
                    b.Resolve<IServices>(),
                    b.Resolve<IPackageRegistration>(),
                    b.ResolveNamed<ICacheStorage>("Policy"),
                    b.ResolveNamed<ICacheStorage>("Keys"),
                    b.Resolve<IKeyConfig>(),
                    b.Resolve<IExtendTask>(),
                    b.Resolve<ISessionTaskExecutor>(),
                    b.Resolve<Obrabex.ControlLibraries.Authentication.Services.Token.ITokenManagement>(),
                    b.Resolve<Obrabex.Libraries.TaskManager.ITaskManager>(),
                    b.Resolve<Obrabex.Libraries.Registrar.Contract.IEsiRegistry>()))
                .As<IEsiSessionConfiguration>().SingleInstance();

            // Shares the ICacheStorage named "Policy" with EsiSessionConfiguration and logs
            // through the Policies trace source registered near the end of this method.
            builder.Register(b => new EsiPolicyStore(
                b.ResolveNamed<ICacheStorage>("Policy"),
                b.Resolve<Obrabex.Libraries.MachineEnvironments.IServiceConnectionFactory>(),
                b.Resolve<ITraceSource<Obrabex.Libraries.Policies.ErrorCodes.TraceEventCodes>>(),
                b.Resolve<Obrabex.Libraries.MachineEnvironments.IServerEnvironment>(),
                b.Resolve<MediatR.IMediator>()))
                .As<IEsiPolicyStore>().SingleInstance();

            // Uses the same IKeyConfig singleton and "Keys" cache as EsiSessionConfiguration, so
            // both work on one key configuration.
            builder.Register(b => new PackageRegistration(
                    b.Resolve<IKeyConfig>(),
                    b.ResolveNamed<ICacheStorage>("Keys"),
                    b.Resolve<Obrabex.Libraries.MachineEnvironments.IServiceConnectionFactory>()))
                .As<IPackageRegistration>().SingleInstance();

            /* Main Session. */
            builder.Register(
                    (c, p) => EsiSession.Configure(c.Resolve<IEsiSessionConfiguration>()))
                    .As<IEsiSession>().SingleInstance();

            /* Registration Requirements */
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireUserAccountInfo())
                .As<Obrabex.Libraries.SessionRequirements.IRequireUserAccountInfo>()
                .SingleInstance();

            // Each requirement resolves the IEsiSession singleton, which EsiSession.Configure
            // builds from IEsiSessionConfiguration on first use, then asks its
            // ApplicationRequirements for one object. SingleInstance keeps that object, so each
            // requirement method runs at most once per container.
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequiresTokenInfo())
                .As<Obrabex.Libraries.SessionRequirements.IRequireTokenInformation>()
                .SingleInstance();

            // Resolving any requirement therefore builds the whole chain: session, configuration,
            // authentication, policy store, mediator and task services.
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequiresPolicyInfo())
                .As<Obrabex.Libraries.SessionRequirements.IRequirePolicyInformation>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequiresMediaAccessInfo())
                .As<Obrabex.Libraries.SessionRequirements.IRequireMediaAccessInformation>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequiresPolicyNotes())
                .As<Obrabex.Libraries.SessionRequirements.IRequirePolicyNotes>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequiresMediaInformation())
                .As<Obrabex.Libraries.SessionRequirements.IRequireMediaInformation>()
                .SingleInstance();

            // Requirements
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireSendAccessRequest())
                .As<Obrabex.Libraries.SessionRequirements.IRequireSendAccessRequest>()
                .SingleInstance();

            // Follows the pattern above: one call on the session's ApplicationRequirements, cached
            // as a singleton under the interface named here.
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireClassificationPolicy())
                .As<Obrabex.Libraries.SessionRequirements.IRequireClassificationPolicy>()
                .SingleInstance();

            // Requirements
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireUpdateProperties())
                .As<Obrabex.Libraries.SessionRequirements.IRequireUpdateProperties>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireReplyUrl())
                .As<Obrabex.Libraries.SessionRequirements.IRequireReplyUrl>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequirePackageRegistration())
                .As<Obrabex.Libraries.SessionRequirements.IRequirePackageRegistration>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequirePackageSearch())
                .As<Obrabex.Libraries.SessionRequirements.IRequirePackageSearch>()
                .SingleInstance();

            // Once resolved, this requirement keeps returning the cached object even after
            // EndSession, because the singleton is not rebuilt.
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireThreatProtectionPolicy())
                .As<Obrabex.Libraries.SessionRequirements.IRequireThreatProtectionPolicy>()
                .SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireTicket())
                .As<Obrabex.Libraries.SessionRequirements.IRequireTicket>().SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireRbpSuppression())
                .As<Obrabex.Libraries.SessionRequirements.IRequireRbpSuppression>().SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireSettingsPolicy())
                .As<Obrabex.Libraries.SessionRequirements.IRequireSettingsPolicy>().SingleInstance();

            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireTaskUpdate())
                .As<Obrabex.Libraries.SessionRequirements.IRequireTaskUpdate>().SingleInstance();

            // A new requirement needs a matching method on ApplicationRequirements and one
            // registration like this; registering the same interface twice lets the later one win.
            builder.Register((c, p) => c.Resolve<IEsiSession>().ApplicationRequirements.RequireSessionStatus())
                .As<Obrabex.Libraries.SessionRequirements.IRequireSessionStatus>().SingleInstance();

            // The source name matches TraceLogger.SourceName; this TraceCodes source is the first
            // argument passed to EsiSessionConfiguration.
            builder.Register(b => b.Resolve<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory>().Create<TraceCodes>("Obrabex.Libraries.SessionManagement"))
                .As<ITraceSource<TraceCodes>>()
                .SingleInstance();

            // Built under the Policies source name for EsiPolicyStore; the TraceEventCodes type
            // keeps it apart from the session's TraceCodes source.
            builder.Register(b => b.Resolve<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory>().Create<Obrabex.Libraries.Policies.ErrorCodes.TraceEventCodes>("Obrabex.Libraries.Policies"))
                .As<ITraceSource<Obrabex.Libraries.Policies.ErrorCodes.TraceEventCodes>>()
                .SingleInstance();

            // Returns the builder it was given so that further registrations can be chained.
            return builder;
        }
    }
}
