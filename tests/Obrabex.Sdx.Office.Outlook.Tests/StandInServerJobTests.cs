using System;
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
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.Office.Outlook.Views;
using Obrabex.Sdx.PackageProcessor;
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

    public Autofac.IContainer Container => _start.Container;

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
/// <summary>The jobs that reach the server stand-in: sent packages, sign-out from the ribbon, an upload and its registration.</summary>
public sealed class StandInServerJobTests : IClassFixture<StandInServerSession>
{
    private readonly StandInServerSession _f;

    public StandInServerJobTests(StandInServerSession fixture) => _f = fixture;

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

    [Fact]
    public void UploadTask_UploadsItsPackage_ThenRegistersIt_SoItsRecipientOpensWhatArrived()
    {
        _f.SignIn();
        // Written as the packagers write one, for bob: its media id and key from the add-in's packager services (the key kept in the session's key store).
        var services = _f.Container.Resolve<IPackagerServices>();
        var mediaId = services.GetMediaId();
        var file = Path.GetTempFileName();
        using (var key = services.GetEncryptionKey(new KeyIdentifier(mediaId.MediaGuid), _f.Mechanism.GetEncryptionAlgorithm()))
        using (var output = File.Create(file))
        {
            var package = ContainerFactory.Create();
            package.SDXParameters = CommonTools.MediaIdToSDXParameters(mediaId);
            package.KeyRetrieval = new Obrabex.Sdx.PackageProcessor.KeyManager(key);
            package.Root.CreateFile("figures.txt", true).AddStream(null, Encoding.UTF8.GetBytes("q3"), package.DefaultContentsAlgorithm);
            package.Write(null, output, ContainerWriteOptions.Default);
        }
        // The task as UploadEmailTask leaves it once its package is written: its MediaInfo filled, the container's hash recorded.
        var task = new UploadEmailTask(Guid.NewGuid())
        {
            ContainerFile = file,
            ContainerHash = CryptoFactory.CreateMD5().ComputeHash(File.ReadAllBytes(file)),
            MediaInfo = new MediaInfo { Id = mediaId, DEMId = "up", DEMType = DEMType.ServerUpload, Contents = new MediaContents(),
                Properties = new MediaProperties { RecipientList = new[] { new RecipientInfo("bob@example.com", "Bob") } } },
        };
        try { task.Run(); }
        finally { File.Delete(file); }

        // Bob asks the server for the package's key until the session's registration has run (the last refusal is thrown).
        MediaAccessInfo access = null;
        using (var bob = new ServiceConnection(_f.Server.Url, "bob@example.com", Secret.FromString("bob-pw")))
            for (var clock = Stopwatch.StartNew(); access == null; Thread.Sleep(100))
                try { access = bob.AccessMedia(mediaId); }
                catch (Exception) when (clock.Elapsed < TimeSpan.FromSeconds(20)) { }
        var reader = new ContainerReader(new MemoryStream(_f.Location.Received.Single().Body), access);
        using (var text = new StreamReader(reader.OpenNodeStream(reader.RootNode.FindChild("figures.txt").NodeId))) Assert.Equal("q3", text.ReadToEnd());
    }
}
