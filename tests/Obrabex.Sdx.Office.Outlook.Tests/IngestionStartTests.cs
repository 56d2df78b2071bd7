/*
 * Checks how ingestion is started and throttled, using an Autofac container from Build in which
 * one Fakes object answers state locks, server sends and mail searches and counts the locks and
 * sends. The start test calls IngestionStarter.Start with a series of settings and checks, through
 * a recording trace, which calls trace something. It also checks that the lock count stops growing
 * after the last call. The throttle test attaches the activity monitor to an Outlook application
 * and raises activation on an explorer. It checks that a V2 run locks but sends nothing while
 * Outlook is active, and sends once the rate accessor allows it again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Events;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Xunit;
using Application = OutlookStandIn.Application;
using Explorer = OutlookStandIn.Explorer;

// Job 23 as the add-in starts it: the runner the policy's settings give, and V2 held back while Outlook is active.
// The V2 state, the server and the mail search are played by one fake; a pass reads Sent Mail through Globals.
[Collection("add-in")]
public sealed class IngestionStartTests
{
    /// <summary>
    /// Taking the collection fixture puts these tests in the "add-in" collection, whose tests xUnit
    /// does not run in parallel.
    /// </summary>
    public IngestionStartTests(AddInFixture fixture)
    {
    }

    [Fact]
    public void Start_RunsWhatTheSettingsGive_AndStartsAnewOnlyWhenTheyChange()
    {
        // Every lock in this test returns a state whose start lies one day after now.
        var fakes = new Fakes { CurrentStart = DateTime.UtcNow.AddDays(1) };
        var trace = new Rec();
        // The starter traces through Rec, so every traced call can be compared as text afterwards.
        var starter = new IngestionStarter(trace);
        using (var container = Build(fakes))
        {
            var locator = new AutofacServiceLocator(container);
            var session = new Application("16.0").Session;

            // Option 0 starts nothing; the trace records the option and the server.
            starter.Start(session, Settings(0, "rbp.test"), locator);
            // Changing to V2 is traced as a settings change and starts a runner, which the next
            // line waits to see lock.
            starter.Start(session, Settings(IngestionSettings.IngestionOption.V2, "rbp.test"), locator);
            Assert.True(SpinWait.SpinUntil(() => fakes.Locks > 0, 10000));
            // The same settings again add no trace line, as the expected list shows.
            starter.Start(session, Settings(IngestionSettings.IngestionOption.V2, "rbp.test"), locator);
            // Settings without a server are traced as not started; the null server joins as an
            // empty string, which is why the expected line ends in a space.
            starter.Start(session, Settings(IngestionSettings.IngestionOption.V2, null), locator);
            // The first sleep lets any pass already under way finish. Equal counts across the
            // second sleep show that no runner kept locking after the last Start.
            Thread.Sleep(200);
            var locks = fakes.Locks;
            Thread.Sleep(200);

            Assert.Equal(locks, fakes.Locks);
            Assert.Equal(new[] { "IngestNotStarted 0 rbp.test", "IngestionSettingsChanged", "IngestNotStarted 2 " }, trace.Lines);
        }
    }

    [Fact]
    public void Throttle_V2SendsNothingWhileOutlookIsActive_AndGoesOnOnceItIsNot()
    {
        // Every lock in this test returns a start one day back.
        var fakes = new Fakes { CurrentStart = DateTime.UtcNow.AddDays(-1) };
        using (var container = Build(fakes))
        {
            var app = new Application("16.0");
            var explorer = new Explorer("Inbox");
            app.Explorers.Add(explorer);
            // Once attached, the monitor's state changes reach the rate controller through the
            // mediator and the registered notification handler.
            container.Resolve<OutlookActivityMonitor>().Attach(app);
            explorer.RaiseActivate();
            // The factory returns a result; Value takes the runner built for V2 settings.
            var runner = IngestionRunnerFactory.Create(app.Session, Settings(IngestionSettings.IngestionOption.V2, "rbp.test"), new AutofacServiceLocator(container)).Value;

            // Execute returns the run's thread; Join bounds the wait.
            Assert.True(runner.Execute().Join(10000));
            // Throttled by the active explorer, the run locks once and sends nothing.
            Assert.Equal("1|0", fakes.Locks + "|" + fakes.Sends);

            explorer.RaiseDeactivate();
            // Waits until the deactivation has reached the controller before running again.
            Assert.True(SpinWait.SpinUntil(() => container.Resolve<IIngestionRateAccessor>().AllowIngest, 10000));
            Assert.True(runner.Execute().Join(30000));
            // The send count is cumulative; the first run sent nothing, so both sends come from
            // the second run.
            Assert.Equal(2, fakes.Sends);
        }
    }

    /// <summary>
    /// Only the server and the option vary between tests; the 20 ms interval keeps a repeating
    /// runner busy within the short sleeps of the start test.
    /// </summary>
    private static IngestionSettings Settings(int option, string server) =>
        new IngestionSettings(server, false, false, false, option, false, TimeSpan.FromMilliseconds(20), null, null);

    private static IContainer Build(Fakes fakes)
    {
        var b = new ContainerBuilder();
        // Any ITraceSource<T> resolves to a NullTraceSource<T>.
        b.RegisterGeneric(typeof(NullTraceSource<>)).As(typeof(ITraceSource<>));
        // The one Fakes instance answers all three interfaces, so its counters see every lock and
        // every send.
        b.RegisterInstance(fakes).As<IIngestionStateHandler>().As<IRbpServer>().As<IMailFinder>();
        // MediatR resolves notification handlers through this delegate.
        b.Register<ServiceFactory>(c =>
        {
            var context = c.Resolve<IComponentContext>();
            return t => context.Resolve(t);
        });
        b.RegisterType<Mediator>().As<IMediator>();
        b.RegisterType<AdjustIngestionRateWhenOutlookActiveStateChangedEventHandler>().As<INotificationHandler<OutlookActiveStateChangedEvent>>();
        // The controller is a single instance under both interfaces, so the rate the handler
        // adjusts is the one the runner reads.
        b.RegisterType<IngestionRateController>().As<IIngestionRateAccessor>().As<IIngestionRateAdjuster>().SingleInstance();
        // The monitor is a single instance, so the test and any component resolving it share one.
        b.RegisterType<OutlookActivityMonitor>().AsSelf().SingleInstance();
        return b.Build();
    }

    private sealed class Fakes : IIngestionStateHandler, IRbpServer, IMailFinder
    {
        public DateTime CurrentStart;
        public int Locks, Sends;

        public Task<StateInformation> LockIngestionAsync(string version)
        {
            // Interlocked because runner threads increment the counters while the test thread
            // reads them.
            Interlocked.Increment(ref Locks);
            // Each lock returns a new state carrying the configured start.
            return Task.FromResult(new StateInformation { Configuration = { CurrentStart = CurrentStart } });
        }

        /// <summary>
        /// The state passed in is returned unchanged.
        /// </summary>
        public Task<StateInformation> UpdateStateAsync(StateInformation state, string version) => Task.FromResult(state);

        public Task<bool> SendRbpMessage(IEnumerable<IngestedMail> mails, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref Sends);
            return Task.FromResult(true);
        }

        /// <summary>
        /// The search adds nothing to ingestMails.
        /// </summary>
        public void ProcessFolder(IRedemptionSession session, MAPIFolder root, List<IngestedMail> ingestMails, string query, DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
        {
        }

        /// <summary>
        /// Any call fails with NotSupportedException.
        /// </summary>
        public IngestionMailItemProperties GetIngestionMailItemProperties(MailItem mailItem) => throw new NotSupportedException();
    }

    private sealed class Rec : NullTraceSource, ITraceSource<AddinEventIds>
    {
        /// <summary>
        /// A concurrent queue, because traces may come from the runner's threads while the test
        /// reads Lines.
        /// </summary>
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public bool IsEnabled(AddinEventIds code) => true;
        /// <summary>
        /// The overloads that take a delegate evaluate it at once, and every overload ends in the
        /// params form below.
        /// </summary>
        public void Trace(AddinEventIds code, Func<object[]> arguments) => Trace(code, arguments());
        /// <summary>
        /// The code and then each argument, joined by single spaces: for example, code
        /// IngestNotStarted with 0 and "rbp.test" gives "IngestNotStarted 0 rbp.test".
        /// </summary>
        public void Trace(AddinEventIds code, params object[] arguments) => Lines.Enqueue(string.Join(" ", new object[] { code }.Concat(arguments)));
        public void Trace(TraceEventType etOverride, AddinEventIds code, Func<object[]> arguments) => Trace(code, arguments());
        public void Trace(TraceEventType etOverride, AddinEventIds code, params object[] arguments) => Trace(code, arguments);
    }
}
