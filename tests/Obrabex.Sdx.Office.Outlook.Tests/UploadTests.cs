using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;
using ServerStandIn;
using Xunit;

[Collection("add-in")]
public sealed class UploadRegistrationTests : IClassFixture<StandInServerSession>
{
    private readonly StandInServerSession _f;

    public UploadRegistrationTests(StandInServerSession fixture) => _f = fixture;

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

/// <summary>051's upload task stopped or cancelled before its upload.</summary>
[Collection("add-in")]
public sealed class UploadTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;

    public UploadTests(SendFixture fixture) => _f = fixture;

    [Fact]
    public void StoppedUpload_DeletesItsContainer_ACancelledOneKeepsItForAResume()
    {
        var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri("http://127.0.0.1:9/lft/") } };
        var dem = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
        var (stopped, cancelled) = (WrittenTask(new byte[] { 1, 2, 3 }), WrittenTask(new byte[] { 4, 5, 6 }));
        stopped.Stop();
        cancelled.Cancel();
        _f.UnderPolicy(dem, Text, () =>
        {
            stopped.Run();
            cancelled.Run();
        });

        Assert.False(File.Exists(stopped.ContainerFile));
        Assert.True(File.Exists(cancelled.ContainerFile));
        File.Delete(cancelled.ContainerFile);
    }

    private static readonly DEMText Text = new DEMText { TextId = "@ServerUpload", Text = "Download it.", TextHtml = "<p>Download it.</p>" };

    /// <summary>A task whose container was written before (its hash recorded), so that it goes on to the upload.</summary>
    private static UploadEmailTask WrittenTask(byte[] bytes)
    {
        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, bytes);
        return new UploadEmailTask(Guid.NewGuid())
        {
            ContainerFile = file,
            ContainerHash = CryptoFactory.CreateMD5().ComputeHash(bytes),
            MediaInfo = new MediaInfo { DEMId = "up", Properties = new MediaProperties { DownloadUrl = "https://dl.example.org/lft/Q3_report-1a2b3c4d5e6f7a8b.switch" }, Contents = new MediaContents() },
        };
    }
}
