using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Autofac;
using CommonServiceLocator;
using MediatR;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Libraries.Configuration.Extensions.DependencyInjection;
using Obrabex.Libraries.Core.Extensions.DependencyInjection;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Libraries.SwitchPackager.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.PackageProcessor;
using Xunit;
using IContainer = Autofac.IContainer;
using MailItem = OutlookStandIn.MailItem;

// Reading secure mail: a mail carrying a package sealed by 027's packager is opened by the preview
// model, permanently decrypted, and its attachments downloaded. The key server and the signed-in
// session are the only parts played by the test.
[Collection("add-in")]
public sealed partial class ReadMailTests : IDisposable
{
    /// <summary>
    /// Server and Session must stay declared above Container: static initializers run in textual
    /// order and Build reads both, so moving Container up would register them while they are still
    /// null.
    /// </summary>
    private static readonly KeyServer Server = new KeyServer();
    /// <summary>
    /// The faked session answers true for the IsSignedIn getter and falls back to the Fake defaults
    /// for every other member, so any interface it returns is itself a fake.
    /// </summary>
    private static readonly IEsiSession Session = Fake.Of<IEsiSession>(m => m.Name == "get_IsSignedIn" ? (object)true : null);
    private static readonly IContainer Container = Build();
    private readonly OutlookStandIn.Application _outlook;
    /// <summary>
    /// The folder name takes a fresh Guid per instance, and xUnit builds a new instance for each
    /// test, so no two tests share a folder or delete each other's.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "readmail-" + Guid.NewGuid().ToString("N"));

    public ReadMailTests(AddInFixture fixture)
    {
        _outlook = (OutlookStandIn.Application)fixture.AddIn.Application;
        var locator = new AutofacServiceLocator(Container);
        // The locator is process-wide static state, so it is set again in every test; otherwise
        // whatever locator another test set last would remain in effect for the preview and
        // decryption code.
        ServiceLocator.SetLocatorProvider(() => locator);
        PackageOpener.ServiceLocator = locator;
        Directory.CreateDirectory(_dir);
    }

    /// <summary>
    /// The recursive delete removes the per-package source folders and any file a test saved under
    /// _dir.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    private static IContainer Build()
    {
        var builder = new ContainerBuilder();
        builder.AddCore().AddDiagnostics().AddRegistrar().AddConfiguration().AddDynamicTextControl().AddSwitchPackager();
        builder.RegisterInstance(Server).As<IPackagerServices>();
        builder.RegisterInstance(Session);
        builder.RegisterInstance(Fake.Of<IRequireSessionStatus>());
        builder.RegisterInstance(Fake.Of<IRequireSettingsPolicy>());
        builder.RegisterInstance(Fake.Of<IDialogLifetimeController>());
        // These services are singletons, so every resolve in every test gets the same instance
        // from the shared container.
        builder.RegisterType<PermanentDecryptionService>().As<IPermanentDecryptionService>().SingleInstance();
        builder.RegisterType<LftDownloadCoordinator>().As<ILftDownloadCoordinator>().SingleInstance();
        builder.RegisterType<LftEmitterProvider>().As<ILftEmitterProvider>().SingleInstance();
        builder.RegisterType<LftDownloadContainer>().As<ILftDownloadContainer>().SingleInstance();
        // LftStartReceiver is the MediatR handler for LftStartMessage, registered without
        // SingleInstance so each resolve builds a new one.
        builder.RegisterType<LftStartReceiver>().As<INotificationHandler<LftStartMessage>>();
        return builder.Build();
    }

    /// <summary>A received mail whose only attachment is a package holding the message body (plain text unless given) and report.txt.</summary>
    private MailItem SwitchMail(string label, string figures, string messageBody = null)
    {
        var container = ContainerFactory.Create();
        container.MediaLabel = label;
        container.InfoProvider = new FileSystemInfoProvider();
        // The default body is a minimal MIME message: headers, then a blank line, then text. The
        // figures value goes into both the body and report.txt so two mails built in one test can
        // be told apart, e.g. "7" gives "The figures are 7." and "secret 7".
        var files = new[]
        {
            ("MessageBody.eml", messageBody ?? "From: Alice <alice@example.org>\r\nSubject: Q3\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nThe figures are " + figures + ".\r\n"),
            ("report.txt", "secret " + figures)
        };
        // Each package gets its own source folder under _dir, so same-named files from an earlier
        // call are not overwritten.
        var source = Directory.CreateDirectory(Path.Combine(_dir, Guid.NewGuid().ToString("N"))).FullName;
        foreach (var (name, text) in files)
        {
            File.WriteAllText(Path.Combine(source, name), text);
            // The file is written to disk first because the container entry is added from that
            // path using the container's default contents algorithm.
            container.Root.CreateFile(name, false).AddStream(null, Path.Combine(source, name), container.DefaultContentsAlgorithm);
        }

        var dem = new DataExchangeMechanism { Id = "dem1", Type = DEMType.FilesCompress, HashAlgorithms = DEMHashAlgorithms.SHA256, Configuration = new File_DEMConfiguration { IsMediasetUploadEnabled = true } };
        var info = new PackageInfo(container, new MediaProperties { Description = "Q3" }, new Account())
        {
            DataExchangeMechanism = dem,
            ContainerFile = Path.Combine(source, "out", "Email-Body.switch"),
            Application = DEMApplication.Outlook,
        };
        // Process is handed the same KeyServer that the container resolves for IPackagerServices,
        // so the key and directory hash stored while sealing are the ones found when the mail is
        // opened.
        PackagerFactory.Create(Server, dem, Session).Process(info, null, Session);

        var item = new MailItem(_outlook) { Subject = "Q3", Body = "Alice sent you a protected message." };
        // The sealed file at ContainerFile is the mail's only attachment, and the plain Body stays
        // a short notice.
        item.Attachments.Add(info.ContainerFile);
        item.Save();
        return item;
    }

    private static async Task<SdxPreviewViewModel> Preview(MailItem item)
    {
        var viewModel = new SdxPreviewViewModel(null, Session);
        // Create receives the view model by ref, and the method returns whatever the variable
        // holds after the call.
        await viewModel.Update(OutlookPreviewModel.Create(item, ref viewModel));
        return viewModel;
    }

    [Fact]
    public async Task SelectedSwitchMail_IsDecryptedIntoItsBodyAndAttachments()
    {
        using (var viewModel = await Preview(SwitchMail("Confidential", "42")))
        {
            Assert.Equal(PreviewState.Loaded, viewModel.State);
            Assert.Contains("The figures are 42.", viewModel.Message.MessageBody);
            // The sender is expected to come from the From header of the packaged body. Only
            // report.txt is listed as an attachment because MessageBody.eml becomes the message
            // itself.
            Assert.Equal("alice@example.org", viewModel.Sender.Address);
            Assert.Equal(new[] { "report.txt" }, viewModel.Message.Attachments.Select(a => a.FileName));
            Assert.True(viewModel.CanPermanentDecrypt);
        }
    }

    [Fact]
    public async Task PermanentDecryption_WritesEachMailsOwnContentBack_EvenUnderTheSameLabel()
    {
        // The service is resolved once and used for both mails, so any state the singleton keeps
        // from the first decryption is still present for the second.
        var service = Container.Resolve<IPermanentDecryptionService>();
        // Both mails use the same label, so decrypting "8" after "7" must still produce the second
        // mail's own body, "The figures are 8.".
        foreach (var figures in new[] { "7", "8" })
        {
            var item = SwitchMail("Confidential", figures);
            using (var viewModel = await Preview(item))
            {
                // The reader comes from the preview's opened package and is cast to the concrete
                // ContainerReader that the service takes. The temporary path and view model passed
                // in are the preview's own.
                await service.PermanentDecryptMailItem(item, (ContainerReader)viewModel.OpenPackageResult.Reader, viewModel.TemporaryPath, viewModel);

                Assert.Contains("The figures are " + figures + ".", item.Body);
                // After decryption the package attachment is gone and report.txt is the only
                // attachment.
                Assert.Equal(new[] { "report.txt" }, item.Attachments.Cast<OutlookStandIn.Attachment>().Select(a => a.DisplayName));
                // One item property must contain the package's media Guid in "N" form (32 hex
                // digits without dashes), so the decrypted mail keeps a reference to its package.
                Assert.Contains(item.ItemProperties.Cast<OutlookStandIn.ItemProperty>(), p => (p.Value as string)?.Contains(viewModel.MediaId.MediaGuid.ToString("N")) == true);
            }
        }
    }

    [Fact]
    public async Task LftDownload_WritesTheChosenAttachmentToDisk_AndFreesThePackage()
    {
        using (var viewModel = await Preview(SwitchMail("Internal", "9")))
        {
            var reader = viewModel.OpenPackageResult.Reader;
            // The download lock is keyed by the package's root node id as a string.
            var package = reader.RootNode.NodeId.ToString();
            var target = Path.Combine(_dir, "saved.txt");
            // AcquireLock returning true shows no earlier test left the lock held. Finding it free
            // after the download shows the coordinator released it.
            Assert.True(Globals.SwitchAddin.DownloadLock.AcquireLock(package));

            // The download runs on a pool thread and ToList forces the lazy result. Waiting at
            // most 30 seconds fails the test instead of hanging the run.
            var download = Task.Run(() => Container.Resolve<ILftDownloadCoordinator>()
                .DownloadFiles(new[] { new LftDownloadInfo(reader, reader.RootNode.FindChild("report.txt").NodeId, target, false) }, Guid.NewGuid()).ToList());
            Assert.True(download.Wait(TimeSpan.FromSeconds(30)));

            // Single also checks that exactly one result came back for the one file requested.
            Assert.Equal(LftState.Downloaded, download.Result.Single().State);
            Assert.Equal("secret 9", File.ReadAllText(target));
            Assert.False(Globals.SwitchAddin.DownloadLock.IsLocked(package));
        }
    }

    /// <summary>The key server: keeps each package's key and directory hash and hands them back to a signed-in reader.</summary>
    private sealed class KeyServer : IPackagerServices
    {
        /// <summary>
        /// Concurrent dictionaries are used because the server is static, shared by all tests and
        /// reached from whatever threads the packager and readers use.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Secret> _keys = new ConcurrentDictionary<Guid, Secret>();
        private readonly ConcurrentDictionary<Guid, HashInfo> _hashes = new ConcurrentDictionary<Guid, HashInfo>();

        /// <summary>
        /// Every call makes a new Guid, so each package gets a distinct media id even under the
        /// same label.
        /// </summary>
        public MediaId GetMediaId() => new MediaId { MediaGuid = Guid.NewGuid(), ServerName = "127.0.0.1" };

        /// <summary>
        /// Stores the generated key under the key identifier's ObjectId and hands back a copy
        /// rather than the stored instance.
        /// </summary>
        public Secret GetEncryptionKey(KeyIdentifier keyIdentifier, EncryptionAlgorithm algorithm) =>
            (_keys[keyIdentifier.ObjectId] = EncryptionKeyHelper.GeneratePackedKey(algorithm)).Copy();

        /// <summary>
        /// Anonymous access gets null. Otherwise the key and hash are looked up by the request's
        /// MediaGuid, so a read works only when that Guid matches the ObjectId the key was stored
        /// under; an unknown Guid throws KeyNotFoundException from the indexer.
        /// </summary>
        public MediaAccessInfo AccessPackage(MediaAccessRequest request, bool anonymousAccess) => anonymousAccess ? null :
            new MediaAccessInfo { Id = request.MediaId, Key = _keys[request.MediaId.MediaGuid].Copy(), DirectoryHash = _hashes[request.MediaId.MediaGuid], Description = "Q3" };

        /// <summary>
        /// Keeps the directory hash of the registered contents, overwriting any earlier entry for
        /// the same Guid.
        /// </summary>
        public void Register(MediaId mediaId, MediaInfo mediaInfo) => _hashes[mediaId.MediaGuid] = mediaInfo.Contents.DirectoryHash;

        /// <summary>
        /// Sent-package links, access requests and uploads are not exercised here, and reaching any
        /// of them throws NotSupportedException.
        /// </summary>
        public string GetSentPackagesUrl() => throw new NotSupportedException();
        public void SendAccessRequest(MediaId mediaId, string message, bool notify) => throw new NotSupportedException();
        public void StartUpload(MediaInfo mediaInfo, PackageUploadInfo uploadInfo) => throw new NotSupportedException();
    }

    private sealed class Account : IRequireUserAccountInfo
    {
        /// <summary>
        /// The fixed account passed into each PackageInfo. Its principal name matches the From
        /// address of the default body.
        /// </summary>
        public UserAccountInfo UserAccountInfo { get; } = new UserAccountInfo { UserPrincipalName = "alice@example.org", DisplayName = "Alice" };
    }

    /// <summary>An interface answered by a function; interfaces it returns are answered the same way, other results default.</summary>
    private sealed class Fake : RealProxy
    {
        /// <summary>
        /// Called with the invoked method on every call; a non-null result is returned unchanged.
        /// </summary>
        private readonly Func<MethodInfo, object> _answer;

        private Fake(Type type, Func<MethodInfo, object> answer) : base(type) => _answer = answer;

        /// <summary>
        /// Without a function, every member falls back to the defaults in Invoke.
        /// </summary>
        public static T Of<T>(Func<MethodInfo, object> answer = null) => (T)Of(typeof(T), answer ?? (m => null));

        private static object Of(Type type, Func<MethodInfo, object> answer) => new Fake(type, answer).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (MethodInfo)call.MethodBase;
            var type = method.ReturnType;
            // The fallback order is the answer first. After that, an interface return type other
            // than an IEnumerable gets a nested Fake with the same function, so chained calls
            // never yield null. A value type gets its default from Activator.CreateInstance, e.g.
            // false or 0. Void, strings, enumerables and classes get null.
            var value = _answer(method) ?? (type.IsInterface && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type) ? Of(type, _answer)
                : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
            // The ReturnMessage carries no out arguments (null, 0) and hands the value back
            // through the transparent proxy with the caller's call context.
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
