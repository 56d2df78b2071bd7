/*
 * Registers in Autofac the service connectors, the executors that run their calls, and two
 * parallel chains behind them, audit and standard, each made of a token cache, a client factory
 * and a client provider. Names tie each chain together: AuditTokenCache feeds AuditFactory, which
 * feeds the AuditClient provider, and the Standard names mirror this. The analytic-events
 * connector uses the audit chain, while the ingestion-state, opinion and ingestion connectors use
 * the standard chain. Caches, factories, providers, the state handler and the trace source are
 * single instances, while connectors, executors and the policy factory get a new instance per
 * resolution, which is Autofac's default.
 */
using Autofac;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Libraries.ServiceConnections.Executors;
using Obrabex.Libraries.ServiceConnections.Interceptors;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.ServiceConnections.Extensions.DependencyInjection
{
    /// <summary>
    ///     Provides extension methods for <see cref="ContainerBuilder" /> to add service connections to the container
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        ///     Adds service connections to the container.
        /// </summary>
        /// <param name="builder">The container builder.</param>
        /// <returns>The container builder with service connections added.</returns>
        public static ContainerBuilder AddServiceConnections(this ContainerBuilder builder)
        {
            // Lambda registrations run only at resolve time, so connectors can be registered
            // before the executors, providers and trace source they resolve further down.
            builder.Register(reg => new AnalyticEventsServiceConnector(
                                                                       reg.Resolve<IServiceExecutor<System.IO.Stream, UploadEventsResponse>>(),
                                                                       reg.ResolveNamed<IRbpClientProvider>("AuditClient")))
                   .As<IAnalyticEventsServiceConnector>();
            // The ingestion-state connector takes two executors, one for acquiring and one for
            // updating state, and shares the standard client provider with the opinion and
            // ingestion connectors.
            builder.Register(reg => new IngestionStateServiceConnector(
                                                                       reg.Resolve<IServiceExecutor<AcquireIngestStateRequest, AcquireIngestStateResponse>>(),
                                                                       reg.Resolve<IServiceExecutor<UpdateIngestStateRequest, UpdateIngestStateResponse>>(),
                                                                       reg.ResolveNamed<IRbpClientProvider>("StandardClient"),
                                                                       reg.Resolve<SessionRequirements.IRequireUserAccountInfo>(),
                                                                       reg.Resolve<ITraceSource<ConnectionEventIds>>()))
                   .As<IIngestionStateServiceConnector>();
            // One state handler, so the lease token and the job definition carry over between calls.
            builder.RegisterType<IngestionStateHandler>().As<Ingestion.V2.IIngestionStateHandler>().SingleInstance();
            // Of the connectors registered here, only the opinion connector is registered with
            // EnableInterfaceInterceptors2.
            builder.Register(reg => new OpinionServiceConnector(
                                                                reg.Resolve<IServiceExecutor<GetOpinionRequest, GetOpinionResponse>>(),
                                                                reg.ResolveNamed<IRbpClientProvider>("StandardClient"),
                                                                reg.Resolve<ITraceSource<ConnectionEventIds>>()))
                   .As<IOpinionServiceConnector>()
                   .EnableInterfaceInterceptors2();
            builder.Register(reg => new IngestionServiceConnector(
                                                                  reg.Resolve<IServiceExecutor<System.Collections.Generic.IEnumerable<PutMessageInformation>, PutMessageResponse>>(),
                                                                  reg.ResolveNamed<IRbpClientProvider>("StandardClient"),
                                                                  reg.Resolve<ITraceSource<ConnectionEventIds>>()))
                   .As<IIngestionServiceConnector>();
            // IngestionServiceExecutor, OpinionServiceExecutor and
            // AcquireIngestStateServiceExecutor each build a policy in their constructor, and with
            // no SingleInstance every resolution creates a new executor and a new policy.
            builder.RegisterType<IngestionServiceExecutor>().As<IServiceExecutor<System.Collections.Generic.IEnumerable<PutMessageInformation>, PutMessageResponse>>();
            builder.RegisterType<OpinionServiceExecutor>().As<IServiceExecutor<GetOpinionRequest, GetOpinionResponse>>();
            // Stream uploads and update-state calls resolve the generic ServiceExecutor itself
            // rather than a subclass of it.
            builder.RegisterType<ServiceExecutor<System.IO.Stream, UploadEventsResponse>>().As<IServiceExecutor<System.IO.Stream, UploadEventsResponse>>();
            builder.RegisterType<AcquireIngestStateServiceExecutor>().As<IServiceExecutor<AcquireIngestStateRequest, AcquireIngestStateResponse>>();
            builder.RegisterType<ServiceExecutor<UpdateIngestStateRequest, UpdateIngestStateResponse>>().As<IServiceExecutor<UpdateIngestStateRequest, UpdateIngestStateResponse>>();
            // One RbpTokenCache type backs two singletons told apart by cacheName. Each can be
            // resolved by its name and also as IClearableCache, so resolving an IEnumerable of
            // IClearableCache yields both, while a plain IClearableCache resolve yields the last
            // one registered, the standard cache.
            builder.RegisterType<RbpTokenCache>().Named<IRbpTokenCache>("AuditTokenCache")
                   .As<IClearableCache>().WithParameter("cacheName", "ObrabexAuditToken")
                   .SingleInstance();
            builder.RegisterType<RbpTokenCache>().Named<IRbpTokenCache>("StandardTokenCache")
                   .As<IClearableCache>().WithParameter("cacheName", "ObrabexStandardToken")
                   .SingleInstance();
            // Both factories take the same ticket, threat-protection policy, trace source and
            // user-account info, and differ only in the token cache and the concrete factory type.
            builder.Register(b => new RbpAuditClientFactory(
                                                            b.ResolveNamed<IRbpTokenCache>("AuditTokenCache"),
                                                            b.Resolve<SessionRequirements.IRequireTicket>(),
                                                            b.Resolve<SessionRequirements.IRequireThreatProtectionPolicy>(),
                                                            b.Resolve<ITraceSource<ConnectionEventIds>>(),
                                                            b.Resolve<SessionRequirements.IRequireUserAccountInfo>())).Named<IRbpClientFactory>("AuditFactory")
                   .SingleInstance();
            builder.Register(b => new RbpStandardClientFactory(
                                                               b.ResolveNamed<IRbpTokenCache>("StandardTokenCache"),
                                                               b.Resolve<SessionRequirements.IRequireTicket>(),
                                                               b.Resolve<SessionRequirements.IRequireThreatProtectionPolicy>(),
                                                               b.Resolve<ITraceSource<ConnectionEventIds>>(),
                                                               b.Resolve<SessionRequirements.IRequireUserAccountInfo>())).Named<IRbpClientFactory>("StandardFactory")
                   .SingleInstance();
            // Each named provider is a singleton, so every connector asking for "StandardClient"
            // shares one RbpClientProvider and the one factory behind it.
            builder.Register(b => new RbpClientProvider(b.ResolveNamed<IRbpClientFactory>("AuditFactory"), b.Resolve<ITraceSource<ConnectionEventIds>>()))
                   .Named<IRbpClientProvider>("AuditClient").SingleInstance();
            builder.Register(b => new RbpClientProvider(b.ResolveNamed<IRbpClientFactory>("StandardFactory"), b.Resolve<ITraceSource<ConnectionEventIds>>()))
                   .Named<IRbpClientProvider>("StandardClient").SingleInstance();
            // PolicyFactory is registered per dependency, so each executor gets its own factory
            // instance.
            builder.RegisterType<PolicyFactory>().As<IPolicyFactory>();
            // The opinion validator is registered under the name OpinionValidator as a Castle
            // DynamicProxy interceptor, with a new instance per resolution.
            builder.RegisterType<OpinionConnectorValidator>().Named<Castle.DynamicProxy.IInterceptor>("OpinionValidator");
            // One trace source with the category "Obrabex.Libraries.ServiceConnections" is created
            // from the ITraceFactory and shared by every component here that resolves ITraceSource
            // of ConnectionEventIds.
            builder.Register(b => b.Resolve<ITraceFactory>().Create<ConnectionEventIds>("Obrabex.Libraries.ServiceConnections")).As<ITraceSource<ConnectionEventIds>>()
                   .SingleInstance();

            // Returning the same builder lets callers chain further registrations.
            return builder;
        }
    }

}
