/*
 * Runs three checks on Outlook add-in classes that are built by hand rather than taken from the
 * add-in's container. The DLP test wires MediatR, the DLP receivers and the library bootstrappers
 * into an Autofac container. It then runs the background coordinator on a one-file package and
 * reads back which mechanism was enabled. The expansion test records a list's members in the
 * per-user cache, persists it and reads it back through a new initialiser. The analytics test
 * sends one Outlook journey event through a trace source into a JSON file listener. All three
 * share one Policies object per test instance, which supplies the DEM policy, classification and
 * user id.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using MediatR.Pipeline;
using Newtonsoft.Json.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Office.Outlook.Analytic.Id;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Analytic.Listeners;
using Obrabex.Sdx.Office.Outlook.Analytic.Stores;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.ClientListeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Pipeline;
using Obrabex.Sdx.Rbp.Client.Models;
using Xunit;
using ContainerFactory = Obrabex.Sdx.Container.ContainerFactory;

// DLP checks (job 10), the distribution-list expansion cache (job 24) and analytics journeys (job 26), with no add-in container:
// the classes are joined as AddEmailProtection joins them; the session is the real one, signed out (registry: "add-in").
[Collection("add-in")]
public sealed class DlpAndAnalyticsTests
{
    /// <summary>
    /// One trace source handed to every constructor here that takes one.
    /// </summary>
    private static readonly ITraceSource<AddinEventIds> Trace = NullTraceSource<AddinEventIds>.Nul;
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own Policies and
    /// therefore its own random UserId and cache file path.
    /// </summary>
    private readonly Policies _policies = new Policies();

    /// <summary>
    /// Taking the collection fixture puts these tests in the "add-in" collection; xUnit runs the
    /// tests of one collection one after another, not in parallel.
    /// </summary>
    public DlpAndAnalyticsTests(AddInFixture fixture)
    {
    }

    /// <summary>
    /// Each call builds a new initialiser over a new reader and factory, so a later call does not
    /// get objects created by an earlier one.
    /// </summary>
    private IExpansionCacheInitialiser CacheInitialiser() =>
        new ExpansionCacheInitialiser(new ExpansionCacheReader(new ExpansionCacheFactory(), _policies, Trace), Trace);

    [Fact]
    public void DlpBackground_ResolvesTheMechanism_ThroughTheMediatorReceivers()
    {
        // The library extensions supply authentication, diagnostics, machine environment,
        // registrar and session management registrations, so the real session is resolved as
        // IEsiSession.
        var b = new ContainerBuilder();
        b.AddAuthentication().AddDiagnostics().AddMachineEnvironments().AddRegistrar().AddSessionManagement();
        // The same Policies instance answers all four requirement interfaces, so every component
        // sees the DEM policy with the "att" and "ns" mechanisms.
        b.RegisterInstance(_policies).As<IRequirePolicyInformation>().As<IRequireClassificationPolicy>()
            .As<IRequireThreatProtectionPolicy>().As<IRequireUserAccountInfo>();
        new Obrabex.Libraries.ServiceConnections.Bootstrapper().Register(b);
        new Obrabex.Libraries.DemProcessor.Bootstrapper().Register(b);
        // A single mediator, so the coordinator and the receivers exchange messages through one
        // instance.
        b.RegisterType<Mediator>().As<IMediator>().SingleInstance();
        // MediatR resolves handlers and behaviours through this delegate; the captured
        // IComponentContext is resolved from c because the context passed to a registration lambda
        // cannot be used after the lambda returns.
        b.Register<ServiceFactory>(c => { var cc = c.Resolve<IComponentContext>(); return t => cc.Resolve(t); });
        // These four behaviours give MediatR its pre-processor, post-processor and exception
        // stages. Without the exception processor behaviour, the exception handler registered
        // below would never run when the DLP start handler throws.
        b.RegisterGeneric(typeof(RequestPostProcessorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
        b.RegisterGeneric(typeof(RequestPreProcessorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
        b.RegisterGeneric(typeof(RequestExceptionActionProcessorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
        b.RegisterGeneric(typeof(RequestExceptionProcessorBehavior<,>)).As(typeof(IPipelineBehavior<,>));
        // Only DlpStartMessage failures are routed to this handler. Its second dependency is
        // passed as null.
        b.Register(c => new DlpStartMessageErrorHandler(c.Resolve<IDataProviderMessageEmitter>(), null, c.Resolve<IHandlerContainer>())).As<IRequestExceptionHandler<DlpStartMessage, bool, Exception>>();
        // The handler container is one instance, shared by the coordinator, the receivers and the
        // final assertion, so the test can see what the run left registered in it.
        b.RegisterType<HandlerContainer>().As<IHandlerContainer>().SingleInstance();
        b.RegisterType<DataProviderMessageEmitter>().As<IDataProviderMessageEmitter>().SingleInstance();
        b.RegisterType<ClientCompletionReceiver>().As<IRequestHandler<DlpCompletedMessage, bool>>();
        // the dialog emitter is left out: the background path shows no dialog
        b.Register(c => new ClientDlpStartReceiver(c.Resolve<IEsiSession>(), _policies, _policies, null, c.Resolve<IDataProviderMessageEmitter>(),
                c.Resolve<IActiveDemProvider>(), c.Resolve<IHandlerContainer>(), new PolicyProvider(c.Resolve<IEsiSession>()),
                c.Resolve<IPreventService>(), new OpinionIdStore(Trace), Trace))
            .As<IRequestHandler<DlpStartMessage, bool>>();
        // Disposing the container at the end of the block releases every component it created,
        // including the singletons.
        using (var c = b.Build())
        {
            // The package holds one file, so the DEM selection has content to work on.
            var files = ContainerFactory.Create();
            files.Root.CreateFile("a.txt", true);
            // The mail has a subject, a sender, one recipient whose expansion state is already
            // Complete, and a body.
            var model = new PackagePropertiesModel(null, "Subject", "me@x.com", false, new[] { "dl@x.com" }, RecipientExpansionState.Complete, false, "body", new string[0]);
            var parameters = new ParametersConfigurationFactory(_policies).CreateDemSelectionParameters(model, files, c.Resolve<IScoreCalculatorFactory>().Create(), null);
            var journey = new EmailJourney(null, null, null, null, new JourneyContext(null));
            // The expansion context is created with no recipients.
            var expansion = CacheInitialiser().GetExistingOrInitialiseNew().CreateContext(
                CreateExpansionContextParameters.Create(new Recipient[0], _policies.DemPolicy, "me@x.com", "me@x.com", Trace));
            // A fresh email identifier for each run keeps this mail's entries apart from any other
            // in the shared handler container.
            var change = new ComposeChangeMessage(new MailItemChangeEvent { EmailIdentifier = Guid.NewGuid().ToString() });

            // the coordinator waits unbounded for the completion message: bound it here
            var run = Task.Run(() => new DlpBackgroundCoordinator(c.Resolve<IMediator>(), c.Resolve<IHandlerContainer>())
                .DoDlpProcessing(new DlpProcessingParameters(change, parameters, journey, EmailRbpContextBuilder.Create().Build(), expansion)));
            // If the coordinator has not finished within 30 seconds, the assertion fails instead
            // of the test hanging.
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            // ValueOr with a throwing lambda rethrows the coordinator's error, so a failed run
            // surfaces its own exception rather than an empty result.
            var result = run.Result.ValueOr(e => throw e);

            var demInfo = result.DemInfo.ValueOrDefault(() => null);
            // Of the two mechanisms in the policy, only "att" comes out enabled; the result
            // compares the ids of the enabled entries.
            Assert.Equal(new[] { "att" }, demInfo.ActiveDemInfo.Where(d => d.Enabled).Select(d => d.Mechanism.Id));
            // An empty handler container after the run shows that nothing from this mail's
            // processing is still registered.
            Assert.Empty(c.Resolve<IHandlerContainer>().Container);
        }
    }

    [Fact]
    public void ExpandedList_IsPersistedPerUser_AndServesTheNextMail()
    {
        // The path is derived from this test instance's UserId, so it is not shared with any other
        // test instance.
        var file = ExpansionCacheUtils.GetExpansionCacheFilePath(_policies.UserId.ToString());
        // Creates the folder the path points into before the cache is written.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        try
        {
            var cache = CacheInitialiser().GetExistingOrInitialiseNew();
            // The context is created for one recipient, the distribution list.
            var first = cache.CreateContext(CreateExpansionContextParameters.Create(new[] { new Recipient { Email = "dl@x.com" } }, _policies.DemPolicy, "me@x.com", "me@x.com", Trace));
            // The opinion reports the list expanded to two members; processing it records the
            // expansion, and the next line shows that this marks the cache dirty.
            first.ProcessOpinion(new GetOpinionResponse
            {
                Expanded = new[] { new Recipient { Email = "dl@x.com", Members = new[] { new Recipient { Email = "ann@x.com" }, new Recipient { Email = "bob@x.com" } } } }.ToList()
            });
            Assert.True(cache.IsDirty);

            // The persist operation writes the cache through the writer; it is given no pipeline
            // context.
            new PersistExpansionCachePipelineOperation(cache, new ExpansionCacheWriter(_policies, Trace)).ExecuteOperation(null);

            // A successful write clears the dirty flag.
            Assert.False(cache.IsDirty);
            // A new initialiser chain, with the same user id, has to find the list's members from
            // what was persisted.
            var next = CacheInitialiser().GetExistingOrInitialiseNew()
                .CreateContext(CreateExpansionContextParameters.Create(new[] { new Recipient { Email = "dl@x.com" } }, _policies.DemPolicy, "me@x.com", "me@x.com", Trace));
            var parameters = new DEMSelectionParameters();
            // Apply copies the context's recipients into the selection parameters. Sorting them
            // before the comparison makes the check independent of the order in which the list and
            // its members are added.
            next.Apply(parameters);
            Assert.Equal(new[] { "ann@x.com", "bob@x.com", "dl@x.com" }, parameters.Recipients.OrderBy(r => r));
        }
        finally
        {
            // The cache file is removed even when an assertion above fails.
            File.Delete(file);
        }
    }

    [Fact]
    public void OutlookJourney_WritesItsEvent_AsAJsonRecord()
    {
        // GetTempFileName creates an empty file, so the listener writes into an existing path.
        var path = Path.GetTempFileName();
        // At the Information level, the journey's Information-level event passes the source's
        // filter.
        var source = new TraceSourceEx("Analytic.Outlook.Outlook", SourceLevels.Information);
        var listener = new JsonFileTraceListener(path);
        source.Listeners.Add(listener);
        // The Analytics wrapper hands this one source to the store whatever category is asked for.
        var store = new OutlookAnalyticsStore(new Analytics(new TraceSourceEx<AnalyticJourneyId>(source)), _policies);

        new OutlookJourney(store).AuthenticationButtonInRibbonPressed();
        // Closing the listener releases the file before it is read back.
        listener.Close();

        // Single requires that exactly one line was written, so exactly one record.
        var record = JObject.Parse(File.ReadAllLines(path).Single());
        File.Delete(path);
        Assert.Equal("Information", (string)record["severityLevel"]);
        // The event id arrives as a string inside the properties object.
        Assert.Equal("50200", (string)record["properties"]["id"]);
        Assert.Contains("Authentication Button in Ribbon Pressed", (string)record["message"]);
    }

    /// <summary>The policies a signed-in session hands out.</summary>
    private sealed class Policies : IRequirePolicyInformation, IRequireClassificationPolicy, IRequireThreatProtectionPolicy, IRequireUserAccountInfo
    {
        /// <summary>
        /// Public, so the expansion test can build the cache file path from the same id the
        /// policies report.
        /// </summary>
        public readonly Guid UserId = Guid.NewGuid();
        private readonly DEMPolicy _dem = new DEMPolicy();

        public Policies()
        {
            // Two mechanisms of different types. The DLP test expects only the attachment
            // mechanism to end up enabled.
            _dem.Mechanisms.Add(new DataExchangeMechanism { Id = "att", Type = DEMType.EmailAttachment });
            _dem.Mechanisms.Add(new DataExchangeMechanism { Id = "ns", Type = DEMType.ComputerNamespace });
        }

        public DEMPolicy DemPolicy => _dem;
        /// <summary>
        /// A classification policy with one label, which is also the default.
        /// </summary>
        public ClassificationPolicy ProvideClassificationPolicy() =>
            new ClassificationPolicy { Classifier = new ClassifierConfiguration(), DefaultLabelId = "L1", Labels = { new SecurityLabel { Id = "L1" } } };
        public ThreatProtection ProvideThreatProtection() => new ThreatProtection();
        /// <summary>
        /// Each read builds a new account object, but every copy carries the same UserId.
        /// </summary>
        public UserAccountInfo UserAccountInfo => new UserRegistrationInfo { UserId = UserId, UserPrincipalName = "me@x.com" };
    }

    private sealed class Analytics : IAnalyticsFactory
    {
        private readonly object _source;
        public Analytics(object source) => _source = source;
        /// <summary>
        /// The held source is cast to the requested type; a call with any T the source does not
        /// implement fails with an InvalidCastException.
        /// </summary>
        public ITraceSource<T> ProvidePolicyBasedAnalytics<T>(string analyticsCategory) where T : struct => (ITraceSource<T>)_source;
    }
}
