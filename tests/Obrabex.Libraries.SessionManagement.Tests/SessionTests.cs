/*
 * Integration tests that build the session-management container from its Autofac registrations,
 * point it at a StandInServer on a free loopback port, and drive sign-in, sign-out, policy sync,
 * tickets, access requests and stored tasks through resolved services. xUnit creates one
 * SessionFixture for the SessionTests class and shares it across its tests, so the session, token
 * store, task manager and temporary home carry state from one test to the next. SignIn therefore
 * signs in again only when the session is not both signed in and connected.
 * SessionTaskExecutorTests takes no fixture and checks the executor's worker loops on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Analytics;
using Obrabex.Libraries.SessionManagement.ErrorCodes;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using ServerStandIn;
using Xunit;

/// <summary>The one process-wide session, joined as 002 joins it, against the server stand-in (stubs/Server) on 127.0.0.1.</summary>
public sealed class SessionFixture : IDisposable
{
    /// <summary>
    /// Each user has a line in users.txt: the address, the password that the tests present later
    /// ("right" and "other"), and the display name that the first test asserts.
    /// </summary>
    public const string Upn = "alice@example.com", Sender = "bob@example.com";
    /// <summary>
    /// A fresh GUID per fixture keeps runs from sharing registry, cache or token files; Dispose
    /// deletes the whole tree.
    /// </summary>
    public readonly string Home = Path.Combine(Path.GetTempPath(), "session-tests-" + Guid.NewGuid().ToString("N"));
    private readonly StandInServer Server;
    public string Url => Server.Url;
    public readonly IContainer Container;

    public SessionFixture()
    {
        // HKLM goes to a temp store (read on first registry use); the caches and token under a temp profile.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Home, "registry"));
        // Files below searches under Home/local, so task files are expected to land under this
        // data directory.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "roaming"));
        // Alice signs in; Bob sends packages. The policies the stand-in synchronises: a classification and a threat protection.
        Directory.CreateDirectory(Path.Combine(Home, "policies"));
        File.WriteAllText(Path.Combine(Home, "users.txt"), $"{Upn} right Alice\n{Sender} other Bob\n");
        // The serialized classification policy's default label is what ProvideClassificationPolicy
        // must return after sign-in ("secret").
        File.WriteAllBytes(Path.Combine(Home, "policies", "c1.xml"), new ClassificationPolicy { DefaultLabelId = "secret" }.Serialize());
        File.WriteAllBytes(Path.Combine(Home, "policies", "t1.xml"),
            new ThreatProtection { Parameters = new List<NameValue> { new NameValue { Name = "AuditOptions", Value = "RbpDataEvents" } } }.Serialize());
        // Port 0 lets the OS pick a free loopback port; the listener is stopped so the server can
        // bind that same port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Server = new StandInServer(((IPEndPoint)free.LocalEndpoint).Port, Path.Combine(Home, "users.txt"), Path.Combine(Home, "policies"));
        free.Stop();
        Server.Start();
        var builder = new ContainerBuilder();
        builder.AddAuthentication().AddDiagnostics().AddMachineEnvironments().AddRegistrar().AddSessionManagement();
        Container = builder.Build();
        // Set after Build and before the first session is resolved, so the client talks to the
        // server started above.
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Server.Url;
    }

    /// <summary>
    /// Resolved on each access rather than kept in a field.
    /// </summary>
    public IEsiSession Session => Container.Resolve<IEsiSession>();

    /// <summary>
    /// Polls every 50 ms for up to 40 s, then asserts one last evaluation, so a timeout fails the
    /// test instead of returning quietly.
    /// </summary>
    public static void Wait(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(40)) Thread.Sleep(50);
        Assert.True(done());
    }

    /// <summary>Stores the refresh token the server gives for Alice's password and starts the sign-in as the program does; waits until online with tasks running.</summary>
    public IEsiSession SignIn()
    {
        var session = Session;
        // Skipped when the shared session is already signed in and connected; after a test signs
        // out, the next call goes through the full sign-in.
        if (!session.SessionStatus().IsSignedIn || !session.SessionStatus().IsConnected)
        {
            string refresh;
            // Gets a refresh token directly with the password over a service connection, which is
            // disposed once the token is read.
            using (var connection = Container.Resolve<IServiceConnectionFactory>().CreateServiceConnection(Upn, Secret.FromString("right")))
                refresh = connection.GetToken(new TokenRequest { TokenType = "Refresh" });
            // Saved with AutoSignIn set, so Authentication(Upn) below can sign in from the stored
            // token rather than from a password.
            Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
                Secret.FromString(refresh).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
            session.Perform().Authentication(Upn);
        }
        // Also waits for the task manager, because the task test adds a task right after SignIn
        // returns.
        Wait(() => session.SessionStatus().IsSignedIn && session.SessionStatus().IsConnected && Container.Resolve<ITaskManager>().IsRunning());
        return session;
    }

    /// <summary>
    /// Searches recursively, because the tasks directory sits at a depth that depends on server URL
    /// and user (see StoredFilePath in the last SessionTests test).
    /// </summary>
    public string[] Files(string name) => Directory.GetFiles(Path.Combine(Home, "local"), name, SearchOption.AllDirectories);

    /// <summary>
    /// Session is resolved from the container, so EndSession has to run before Container.Dispose.
    /// </summary>
    public void Dispose()
    {
        Session.EndSession();
        Container.Dispose();
        Server.Dispose();
        if (Directory.Exists(Home)) Directory.Delete(Home, true);
    }
}

/// <summary>
/// A task that blocks in OnRun on the static Gate for up to 30 s; RemoveOnComplete makes its .task
/// file disappear once it finishes, which is what the first test waits for.
/// </summary>
public sealed class GateTask : BaseTask
{
    /// <summary>
    /// Static and shared by every GateTask, so a test must Reset it before adding a task that
    /// should stay blocked.
    /// </summary>
    public static readonly ManualResetEventSlim Gate = new ManualResetEventSlim(false);
    public GateTask() => RemoveOnComplete = true;
    protected override void OnRun() => Gate.Wait(TimeSpan.FromSeconds(30));
    protected override string getTaskType() => "gate";
}

public sealed class SessionTests : IClassFixture<SessionFixture>
{
    private readonly SessionFixture _f;

    public SessionTests(SessionFixture fixture) => _f = fixture;

    [Fact]
    public void SignIn_SynchronisesPolicies_HandsThemOut_AndRunsStoredTasks()
    {
        var session = _f.SignIn();

        Assert.Equal(SessionFixture.Upn, session.Query().Upn);
        Assert.Equal("secret", _f.Container.Resolve<IRequireClassificationPolicy>().ProvideClassificationPolicy().DefaultLabelId);
        Assert.Equal("Alice", _f.Container.Resolve<IRequireUserAccountInfo>().UserAccountInfo.DisplayName);
        Assert.True(_f.Container.Resolve<IRequireSessionStatus>().IsSignedIn);
        // the synced threat protection asks for data events: a real tracer, not the null one
        Assert.NotSame(NullTraceSource<TraceCodes>.Nul, _f.Container.Resolve<IAnalyticsFactory>().ProvidePolicyBasedAnalytics<TraceCodes>("Send"));

        // Reset first so the task stays in OnRun and its .task file is still on disk when it is
        // counted; Set then releases it and the file must vanish.
        GateTask.Gate.Reset();
        var task = new GateTask();
        _f.Container.Resolve<IRequireTaskUpdate>().Add(task);
        Assert.Single(_f.Files(task.Id + ".task"));
        GateTask.Gate.Set();
        SessionFixture.Wait(() => _f.Files(task.Id + ".task").Length == 0);
    }

    [Fact]
    public void SignOut_DropsTokenAndPolicySession()
    {
        var session = _f.SignIn();
        session.Perform().SignOut();

        Assert.False(session.SessionStatus().IsSignedIn);
        // After sign-out the policies report the display name "Unknown" rather than the one
        // synchronised at sign-in.
        Assert.Equal("Unknown", session.Policies().UserAccountInfo.DisplayName);
        Assert.Null(_f.Container.Resolve<IPersistentRefreshTokenFactory>().Load());
        Assert.False(_f.Container.Resolve<ITaskManager>().IsRunning());
    }

    [Fact]
    public void AccessRequest_ForAPackageBobSent_IsSentAndGivenItsId()
    {
        // The sender registers the package over its own connection, so the server knows it before
        // the signed-in user asks for access.
        _f.SignIn();
        var package = new MediaId { MediaGuid = Guid.NewGuid() };
        using (var bob = new ServiceConnection(_f.Url, SessionFixture.Sender, Secret.FromString("other")))
            bob.Register(DEMType.Automatic, package, new MediaProperties(), Secret.FromByteArray(new byte[32]), new MediaContents());

        var request = _f.Container.Resolve<IRequireSendAccessRequest>().ProvideSendAccessRequest(package, "May I read it?", true);

        Assert.NotEqual(Guid.Empty, request);
    }

    [Fact]
    public void Ticket_ForTheRbpService_NamesTheSignedInUserTheServiceAndTheNonce()
    {
        _f.SignIn();

        // .Result blocks until the ticket arrives; the assertion checks only the prefix, which
        // carries user, service and nonce.
        var ticket = _f.Container.Resolve<IRequireTicket>().GetTicketAsync("n0nce", "rbp", null, CancellationToken.None).Result;

        Assert.StartsWith($"$ticket:{SessionFixture.Upn}:rbp:n0nce:", Encoding.UTF8.GetString(ticket));
    }

    [Fact]
    public void Ticket_WhileSignedOut_IsRefused()
    {
        // Signing in and then out makes the refusal independent of what state earlier tests left
        // behind.
        _f.SignIn().Perform().SignOut();

        Assert.Throws<AuthenticationException>(() => _f.Container.Resolve<IRequireTicket>().GetTicket("n0nce", "rbp"));
    }

    [Fact]
    public void TaskCorrupted_DeletesTheTaskFileAndItsTemp()
    {
        var session = _f.SignIn();
        var id = Guid.NewGuid();
        // CreateDirectory returns the existing directory when it is already there, so this also
        // works after earlier tests have written tasks.
        var tasks = Directory.CreateDirectory(_f.Container.Resolve<IClientConfiguration>().StoredFilePath(_f.Url, SessionFixture.Upn, "Tasks")).FullName;
        File.WriteAllText(Path.Combine(tasks, id + ".task"), "x");
        File.WriteAllText(Path.Combine(tasks, id + ".task.temp"), "x");

        session.Tasks().TaskCorrupted(id);

        // The id + "*" pattern matches both id.task and id.task.temp, so an empty result means
        // both were deleted.
        Assert.Empty(Directory.GetFiles(tasks, id + "*"));
    }
}

public sealed class SessionTaskExecutorTests
{
    [Fact]
    public void Worker_RunsOnlyWhileTheConditionHolds_AndStopsOnCancel()
    {
        // Runs without a container; the counters are raised with Interlocked because the workers
        // run them on other threads.
        var executor = new SessionTaskExecutor(new NullTraceSource<TraceCodes>());
        int gated = 0, runs = 0;
        var open = false;
        var worker = executor.StartWorker(() => open, () => Interlocked.Increment(ref gated), TimeSpan.FromMilliseconds(20));
        var plain = executor.StartWorker(() => Interlocked.Increment(ref runs), TimeSpan.FromMilliseconds(20));
        // About ten 20 ms intervals pass with the condition false, so gated must still be 0 if the
        // condition is checked before each run.
        Thread.Sleep(200);
        Assert.Equal(0, gated);
        open = true;
        SessionFixture.Wait(() => gated > 0 && runs > 1);

        // One worker is stopped through the executor and the other cancelled directly; 100 ms lets
        // any run already in progress finish before the counts are captured.
        executor.StopWorker(worker);
        plain.Cancel();
        Thread.Sleep(100);
        var after = new[] { gated, runs };
        // Equal counts 200 ms later mean neither worker ran again after being stopped.
        Thread.Sleep(200);
        Assert.Equal(after, new[] { gated, runs });
        Assert.True(runs > 1);
    }
}
