using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
using Obrabex.Sdx.ClientServer.CSLib.Tests;
using Xunit;

/// <summary>The one process-wide session, joined as 002 joins it, against a SOAP listener on 127.0.0.1.</summary>
public sealed class SessionFixture : IDisposable
{
    public const string Upn = "alice@example.com";
    public readonly string Home = Path.Combine(Path.GetTempPath(), "session-tests-" + Guid.NewGuid().ToString("N"));
    private readonly SoapServer Server;
    public string Url => Server.Url;
    public List<string> Operations => Server.Operations;
    public readonly IContainer Container;

    public SessionFixture()
    {
        // HKLM goes to a temp store (read on first registry use); the caches and token under a temp profile.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Home, "registry"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "roaming"));
        Server = new SoapServer(Answer);
        var builder = new ContainerBuilder();
        builder.AddAuthentication().AddDiagnostics().AddMachineEnvironments().AddRegistrar().AddSessionManagement();
        Container = builder.Build();
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Server.Url;
    }

    public IEsiSession Session => Container.Resolve<IEsiSession>();

    private static string Token(string type, int minutes) =>
        $"$token:{Upn}:{DateTime.UtcNow.AddMinutes(minutes).ToFileTimeUtc():X}:{type}/esi.test:127.0.0.1:{DateTime.UtcNow.ToFileTimeUtc():X}:x";

    private static string Encoded(string id, Policy policy) =>
        $"<EncodedPolicy><PolicyType>{Policy.GetPolicyTypeFromType(policy.GetType())}</PolicyType><Id>{id}</Id><Data>{Convert.ToBase64String(policy.Serialize())}</Data></EncodedPolicy>";

    private static string Answer(string op, string request)
    {
        switch (op)
        {
            case "Ping": return SoapServer.Result(op, "pong");
            case "GetToken": return SoapServer.Result(op, Token("Full", 10));
            case "Synchronize":
                var threats = new ThreatProtection { Parameters = new List<NameValue> { new NameValue { Name = "AuditOptions", Value = "RbpDataEvents" } } };
                return SoapServer.Result(op,
                    $"<Version><AccountVersion>a1</AccountVersion></Version><TimeStampUtc>{DateTime.UtcNow:o}</TimeStampUtc>" +
                    $"<RefreshAfterUtc>{DateTime.UtcNow.AddHours(1):o}</RefreshAfterUtc><NewPolicies>" +
                    Encoded("c1", new ClassificationPolicy { DefaultLabelId = "secret" }) + Encoded("t1", threats) +
                    "</NewPolicies><MustChangePassword>false</MustChangePassword><AccountInformation><DisplayName>Alice</DisplayName></AccountInformation>");
            default: return SoapServer.Fault("InternalError", "GeneralFailure");
        }
    }

    public static void Wait(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(40)) Thread.Sleep(50);
        Assert.True(done());
    }

    /// <summary>Stores a refresh token and starts the sign-in as the program does; waits until online with tasks running.</summary>
    public IEsiSession SignIn()
    {
        var session = Session;
        if (!session.SessionStatus().IsSignedIn || !session.SessionStatus().IsConnected)
        {
            Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
                Secret.FromString(Token("Refresh", 60)).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
            session.Perform().Authentication(Upn);
        }
        Wait(() => session.SessionStatus().IsSignedIn && session.SessionStatus().IsConnected && Container.Resolve<ITaskManager>().IsRunning());
        return session;
    }

    public string[] Files(string name) => Directory.GetFiles(Path.Combine(Home, "local"), name, SearchOption.AllDirectories);

    public void Dispose()
    {
        Session.EndSession();
        Container.Dispose();
        Server.Dispose();
        if (Directory.Exists(Home)) Directory.Delete(Home, true);
    }
}

public sealed class GateTask : BaseTask
{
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
        lock (_f.Operations) Assert.Contains("Synchronize", _f.Operations);
        Assert.Equal("secret", _f.Container.Resolve<IRequireClassificationPolicy>().ProvideClassificationPolicy().DefaultLabelId);
        Assert.Equal("Alice", _f.Container.Resolve<IRequireUserAccountInfo>().UserAccountInfo.DisplayName);
        Assert.True(_f.Container.Resolve<IRequireSessionStatus>().IsSignedIn);
        // the synced threat protection asks for data events: a real tracer, not the null one
        Assert.NotSame(NullTraceSource<TraceCodes>.Nul, _f.Container.Resolve<IAnalyticsFactory>().ProvidePolicyBasedAnalytics<TraceCodes>("Send"));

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
        Assert.Equal("Unknown", session.Policies().UserAccountInfo.DisplayName);
        Assert.Null(_f.Container.Resolve<IPersistentRefreshTokenFactory>().Load());
        Assert.False(_f.Container.Resolve<ITaskManager>().IsRunning());
    }

    [Fact]
    public void TaskCorrupted_DeletesTheTaskFileAndItsTemp()
    {
        var session = _f.SignIn();
        var id = Guid.NewGuid();
        var tasks = Directory.CreateDirectory(_f.Container.Resolve<IClientConfiguration>().StoredFilePath(_f.Url, SessionFixture.Upn, "Tasks")).FullName;
        File.WriteAllText(Path.Combine(tasks, id + ".task"), "x");
        File.WriteAllText(Path.Combine(tasks, id + ".task.temp"), "x");

        session.Tasks().TaskCorrupted(id);

        Assert.Empty(Directory.GetFiles(tasks, id + "*"));
    }
}

public sealed class SessionTaskExecutorTests
{
    [Fact]
    public void Worker_RunsOnlyWhileTheConditionHolds_AndStopsOnCancel()
    {
        var executor = new SessionTaskExecutor(new NullTraceSource<TraceCodes>());
        int gated = 0, runs = 0;
        var open = false;
        var worker = executor.StartWorker(() => open, () => Interlocked.Increment(ref gated), TimeSpan.FromMilliseconds(20));
        var plain = executor.StartWorker(() => Interlocked.Increment(ref runs), TimeSpan.FromMilliseconds(20));
        Thread.Sleep(200);
        Assert.Equal(0, gated);
        open = true;
        SessionFixture.Wait(() => gated > 0 && runs > 1);

        executor.StopWorker(worker);
        plain.Cancel();
        Thread.Sleep(100);
        var after = new[] { gated, runs };
        Thread.Sleep(200);
        Assert.Equal(after, new[] { gated, runs });
        Assert.True(runs > 1);
    }
}
