using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Views;
using OutlookStandIn;
using ServerStandIn;
using Xunit;

/// <summary>The add-in's container as its start builds it (<see cref="StartFixture"/>) and the server stand-in (stubs/Server) on 127.0.0.1
/// with alice and bob, given the Sender service's location; its DEM policy one ServerUpload mechanism to an upload listener on 127.0.0.1.</summary>
public sealed class StandInServerSession : IDisposable
{
    public const string Upn = "alice@example.com", SenderUrl = "http://127.0.0.1/sender/";
    private readonly string _home = Path.Combine(Path.GetTempPath(), "outlook-server-" + Guid.NewGuid().ToString("N"));
    private readonly StartFixture _start = new StartFixture();
    internal readonly UploadServer Location = new UploadServer();
    public readonly StandInServer Server;
    public readonly DataExchangeMechanism Mechanism;

    public StandInServerSession()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        Directory.CreateDirectory(Path.Combine(_home, "policies"));
        File.WriteAllText(Path.Combine(_home, "users.txt"), Upn + " alice-pw Alice\nbob@example.com bob-pw Bob\n");
        Mechanism = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = new UploadLocation { Server = new ServerLocation { Uri = new Uri(Location.Url + "lft/") } } } };
        File.WriteAllBytes(Path.Combine(_home, "policies", "dem.xml"), new DEMPolicy { Mechanisms = { Mechanism } }.Serialize());
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Server = new StandInServer(((IPEndPoint)free.LocalEndpoint).Port, Path.Combine(_home, "users.txt"), Path.Combine(_home, "policies"), null, SenderUrl);
        free.Stop();
        Server.Start();
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Server.Url;
    }

    public IContainer Container => _start.Container;

    public IEsiSession Session => Container.Resolve<IEsiSession>();

    /// <summary>Stores the refresh token the server gives for Alice's password and signs the session in with it; gives that token.</summary>
    public string SignIn()
    {
        string refresh;
        using (var connection = Container.Resolve<IServiceConnectionFactory>().CreateServiceConnection(Upn, Secret.FromString("alice-pw")))
            refresh = connection.GetToken(new TokenRequest { TokenType = "Refresh" });
        Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
            Secret.FromString(refresh).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
        // The session is one per process: another class may have ended its connectivity thread, so the sign-in is also run here.
        Session.Perform().Authentication(Upn).Perform().AuthenticationAndWait();
        SignedInSession.Wait(() => Session.SessionStatus().IsSignedIn && Session.SessionStatus().IsConnected && Container.Resolve<ITaskManager>().IsRunning());
        Session.Policies().Synchronise();
        return refresh;
    }

    public void Dispose()
    {
        _start.Dispose();
        Server.Dispose();
        Location.Dispose();
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }
}

[Collection("add-in")]
public sealed class SentPackagesAndSignOutTests : IClassFixture<StandInServerSession>
{
    private readonly StandInServerSession _f;

    public SentPackagesAndSignOutTests(StandInServerSession fixture) => _f = fixture;

    [Fact]
    public void SentPackages_IsTheSenderLocationTheServerGives()
    {
        _f.SignIn();

        // What the ribbon's sent-packages button opens.
        Assert.Equal(StandInServerSession.SenderUrl, _f.Container.Resolve<Obrabex.Sdx.PackageProcessor.IPackagerServices>().GetSentPackagesUrl());
    }

    [Fact]
    public void SignOut_FromTheRibbon_LogsOutAtTheServer_SoItsTokenIsRefused()
    {
        var refresh = _f.SignIn();
        var c = _f.Container;
        var ribbon = new SwitchRibbon();
        // As the add-in's start hands the ribbon its services.
        ribbon.ConfigureServices(c.Resolve<Obrabex.Sdx.PackageProcessor.IPackagerServices>(), c.Resolve<Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISignOutLock>(),
            _f.Session, c.Resolve<GalaSoft.MvvmLight.Messaging.IMessenger>(), c.Resolve<Obrabex.Sdx.Office.Outlook.Internal.Interfaces.IPolicyProvider>(),
            c.Resolve<Obrabex.ControlLibraries.Dialogs.Contracts.IDialogLauncher>(), c.Resolve<Obrabex.Libraries.Registrar.Contract.IEsiRegistry>(),
            c.Resolve<Obrabex.Sdx.Office.Outlook.Analytic.Journey.IOutlookJourney>(), c.Resolve<Obrabex.Libraries.ServiceConnections.Rbp.IClearableCache>(),
            c.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IPreventSettings>(), c.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IRibbonSettings>(),
            c.Resolve<Obrabex.Libraries.Configuration.PolicySettings.ILftSettings>(), c.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IGatewaySettings>());

        ribbon.OnSessionButtonClick(new RibbonControl("session"));

        Assert.False(_f.Session.SessionStatus().IsSignedIn);
        using (var elsewhere = new ServiceConnection(_f.Container.Resolve<IEsiServerConfiguration>().EsiHost, null, Secret.FromString(refresh)))
            Assert.Throws<InvalidCredentialException>(() => elsewhere.GetToken(new TokenRequest { TokenType = "Full" }));
    }
}
