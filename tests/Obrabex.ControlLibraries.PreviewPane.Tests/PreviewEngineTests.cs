/*
 * End-to-end tests of the preview engine. Each test writes an encrypted package to a temp path and
 * sets _server to decide how the access call answers. Open then resolves the configurator, hooks
 * the state and completion callbacks, runs ConfigureControl inline and returns the last view
 * state. The class itself serves as session, text reader, key retrieval and registry source, so
 * the container resolves those interfaces to this instance. Tests check which state came last and
 * what, if anything, was reported through InformDecryptionComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.PreviewPane.Extensions;
using Obrabex.ControlLibraries.PreviewPane.Factories;
using Obrabex.ControlLibraries.PreviewPane.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using Obrabex.Libraries.Packages.Extensions.DependencyInjection;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Libraries.Packages.Providers;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Xunit;

namespace Obrabex.ControlLibraries.PreviewPane.Tests
{
    // A package file is written with 043 and opened through AddPreviewPane + AddPackages, as the SdxViewer joins them;
    // the server, policy notes and access requests are fakes.
    public sealed class PreviewEngineTests : IDisposable, IRequireMediaAccessInformation, IRequirePolicyInformation, IRequireTokenInformation,
        IRequirePolicyNotes, IRequireSendAccessRequest, IObrabexFileReader, IKeyRetrieval, IRegistryProviderFactory, IRegistryProvider
    {
        private const string Mime = "MIME-Version: 1.0\r\nFrom: Alice <alice@example.com>\r\nTo: bob@example.com\r\nSubject: s\r\n" +
            "Content-Type: text/plain\r\n\r\nHello\r\n";
        /// <summary>
        /// The fixed 32 bytes 1..32 serve as both data and header key, so writing and reading use
        /// the same key.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        /// <summary>
        /// GetTempFileName creates an empty file; WritePackage overwrites it and Dispose deletes
        /// it.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();
        private readonly Autofac.IContainer _container;
        private readonly List<object> _states = new List<object>();
        private readonly List<InformDecryptionCompleteModel> _done = new List<InformDecryptionCompleteModel>();
        private Func<MediaAccessRequest, MediaAccessInfo> _server;
        private byte[] _hash;
        private string _sentRequest;

        public PreviewEngineTests()
        {
            // Makes this class the text reader, whose indexer returns the key, so shown texts
            // equal their keys.
            FileReaderCache.LoadAndCache(this);
            var builder = new ContainerBuilder().AddPreviewPane().AddPackages();
            builder.RegisterInstance(this).As<IRequireMediaAccessInformation, IRequirePolicyInformation, IRequireTokenInformation>().As<IRequirePolicyNotes, IRequireSendAccessRequest, IRegistryProviderFactory>();
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            File.Delete(_path);
        }

        public MediaAccessInfo ProvideMediaAccessInfo(MediaAccessRequest accessRequest) => _server(accessRequest);
        public DEMPolicy DemPolicy => new DEMPolicy();
        public string Upn => "bob@example.com";
        public IEnumerable<PolicyNote> ProvidePolicyNotes(MediaId mediaId, string[] ids) => ids.Select(id => new PolicyNote { Id = id, Title = "Terms", BodyHtml = "<p>Keep it secret</p>" });
        public Guid ProvideSendAccessRequest(MediaId mediaId, string message, bool notifyOnDecision) { _sentRequest = message; return Guid.NewGuid(); }
        public string InstallLocation { get; set; }
        public IRegistryProvider Create() => this;
        public string this[string key] => key;
        public string ReplaceWithParameters(string resourceName, params object[] arguments) => resourceName;
        public Secret GetDataKey(Sdx.Container.IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) => Secret.FromByteArray(Key);
        public Secret GetHeaderKey(Sdx.Container.IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) => Secret.FromByteArray(Key);

        /// <summary>
        /// With a message, the package holds MessageBody.eml built from Mime; without one, it holds
        /// a Docs folder instead. Offline information, when given, is added as container
        /// extensions.
        /// </summary>
        private void WritePackage(bool message = true, MediaOfflineInformation offline = null)
        {
            var c = ContainerFactory.Create();
            c.MediaLabel = "JD-1";
            c.SDXParameters = new SDXParameters { MediaId = Guid.NewGuid(), OrganizationId = Guid.NewGuid(), ServerName = "server" };
            c.KeyRetrieval = this;
            if (message)
                c.Root.CreateFile("MessageBody.eml", true).AddStream(null, Encoding.ASCII.GetBytes(Mime), c.DefaultContentsAlgorithm);
            c.Root.CreateFile("report.txt", true).AddStream(null, new byte[] { 1, 2, 3 }, c.DefaultContentsAlgorithm);
            if (!message)
                c.Root.CreateSubdirectory("Docs", null).CreateFile("a.txt", true).AddStream(null, new byte[] { 1, 2 }, c.DefaultContentsAlgorithm);
            offline?.AddExtensions(c);
            using (var file = File.Create(_path))
                c.Write(null, file, ContainerWriteOptions.Default);
            // Taken after writing, so Access reports the hash of the very file on disk.
            _hash = c.CalculateDirectoryHash(HashAlgorithmId.SHA256);
        }

        /// <summary>
        /// The access key is the byte 0x10 followed by Key, the same form used for the offline key.
        /// </summary>
        private MediaAccessInfo Access() => new MediaAccessInfo
        {
            Key = Secret.FromByteArray(new byte[] { 0x10 }.Concat(Key).ToArray()),
            CreatorInfo = new CreatorInfo { UserPrincipalName = "alice@example.com", EmailAddress = "alice@example.com", DisplayName = "Alice" },
            Description = "Quarterly",
            RestrictionList = new Restriction[0],
            DirectoryHash = new HashInfo { Algorithm = DEMHashAlgorithms.SHA256, Value = _hash },
        };

        /// <summary>
        /// The SOAP fault carries the subcode AccessDenied wrapping the given subCode, and the
        /// listed note ids become RequiredPolicyNotes.
        /// </summary>
        private static AccessDeniedException Denied(string subCode, params string[] notes) =>
            new AccessDeniedException(new SoapException("denied", SoapException.ClientFaultCode, "", "", null,
                new SoapFaultSubCode(new XmlQualifiedName("AccessDenied"), new SoapFaultSubCode(new XmlQualifiedName(subCode))), null),
                new CPFaultDetails { RequiredPolicyNotes = notes });

        private T Open<T>(Action<IPreviewViewModelConfigurator> join = null)
        {
            var configurator = _container.Resolve<IPreviewViewModelConfigurator>();
            join?.Invoke(configurator);
            // Set after join, so a test's own setup cannot replace the recording callbacks.
            configurator.ControlViewStateChanged = _states.Add;
            configurator.InformDecryptionComplete = _done.Add;
            // All states are recorded by the time ConfigureControl returns.
            SynchronizationContext.SetSynchronizationContext(null); // as off the UI thread: the engine runs inline
            configurator.ConfigureControl(_path);
            // Fails the test if the last state is of any other type, otherwise returns it typed.
            return Assert.IsType<T>(_states.Last());
        }

        [Fact]
        public void ConfigureControl_ShowsLoadingThenTheMessage_AndReportsTheCreator()
        {
            WritePackage();
            _server = r => Access();

            var view = Open<SdxViewMessageViewModel>();

            Assert.IsType<SdxLoadingViewModel>(_states.First());
            // The subject comes from the access Description rather than the MIME Subject, and the
            // recipient from the message.
            Assert.Equal(new[] { "Quarterly", "Alice", "bob@example.com" }, new[] { view.Subject, view.Sender.DisplayName, view.To.Single().EmailAddress });
            Assert.Contains(view.Attachments, a => a.FileName == "report.txt");
            var done = _done.Single();
            Assert.True(done.Success);
            // Completion reports the creator's UPN.
            Assert.Equal("alice@example.com", done.UserPrincipalName);
        }

        [Fact]
        public void AttachmentMenu_CopyAndSaveAll_ReachThePanesRequests()
        {
            WritePackage();
            _server = r => Access();
            var copied = new List<uint>();
            var saved = new List<Events.AttachmentEventArgs>();
            var view = Open<SdxViewMessageViewModel>(c =>
            {
                c.CopyAttachmentRequest = (context, id) => copied.Add(id);
                c.SaveAttachmentRequest = (context, args) => saved.Add(args);
            });
            var report = view.Attachments.Single(a => a.FileName == "report.txt");

            view.CopyCommand.Execute(report); // the menu's Copy item, with the attachment
            view.SaveAttachmentCommand.Execute(null); // the menu's Save all item, with no parameter

            // Copy passes the attachment's NodeId, and Save all sets All on the event arguments.
            Assert.Equal(new[] { report.NodeId }, copied);
            Assert.True(saved.Single().All);
        }

        [Fact]
        public void PackageWithoutMessage_IsAFolderTree_NestingDirectoriesWithTheirFiles()
        {
            WritePackage(message: false);
            _server = r => Access();
            using (var stream = File.OpenRead(_path))
            {
                var context = _container.Resolve<IPackageDecrypter>().OpenContainer(stream).OpenPackageContext;

                Assert.True(context.IsAdvancedStructure); // the engine shows it in the folder view (WPF, not loadable here)
                // The single root node holds top-level files, with each folder as a child holding
                // its own files.
                var root = TreeViewModelBuilder.Create(context.Container.Root).Build().Single();
                Assert.Equal(new[] { "report.txt" }, root.Attachments.Select(f => f.Name));
                Assert.Equal("a.txt", root.Children.Single(d => d.Name == "Docs").Attachments.Single().Name);
            }
        }

        [Fact]
        public void PolicyNotes_WrongAnswerStays_AcceptingOpensAgainWithTheNotes()
        {
            WritePackage();
            // The server denies access, listing pn1 as required, until the request carries pn1
            // among AcceptedPolicyIds.
            _server = r => r.AcceptedPolicyIds?.Contains("pn1") == true ? Access() : throw Denied("AuthenticationRequired", "pn1");

            var notes = Open<SdxPolicyNotesViewModel>();
            Assert.Equal("Terms", notes.RequiredPolicyNotes.Single().Title);
            Assert.Equal("<p>Keep it secret</p>", notes.RequiredPolicyNotes.Single().BodyHtml); // the template's browser shows it
            // Nothing is reported as done while the notes wait for an answer.
            Assert.False(_done.Any());

            // A question with a digits-only pattern rejects "abc", sets the error state and keeps
            // the notes view.
            notes.RequiredPolicyNotes[0].IsQuestion = true;
            notes.RequiredPolicyNotes[0].ValidationPattern = "^[0-9]+$";
            notes.RequiredPolicyNotes[0].Answer = "abc";
            notes.AcceptPolicyCommand.Execute(null);
            Assert.True(notes.RequiredPolicyNotes[0].HasErrorState);
            Assert.IsType<SdxPolicyNotesViewModel>(_states.Last());

            // Once the note is no longer a question, accepting resends the request with pn1 and
            // the message opens.
            notes.RequiredPolicyNotes[0].IsQuestion = false;
            notes.AcceptPolicyCommand.Execute(null);
            Assert.IsType<SdxViewMessageViewModel>(_states.Last());
            Assert.True(_done.Single().Success);
        }

        [Fact]
        public void RefusedRecipient_CanRequestAccess()
        {
            WritePackage();
            // The RecipientNotAllowed subcode leads to the request-access view.
            _server = r => throw Denied("RecipientNotAllowed");

            var request = Open<SdxRequestAccessViewModel>();
            request.RequestAccessMessage = "please";
            request.RequestAccessCommand.Execute(null);

            Assert.Equal("please", _sentRequest);
            Assert.Equal(AccessRequestState.Complete, request.AccessRequestState);
            Assert.Equal("WpfRequestAccessComplete", request.CompleteText); // this test's text reader gives the key back
            // Completion is still reported as failed after the request is sent.
            Assert.False(_done.Single().Success);
        }

        [Fact]
        public void ServerDownWithOfflineCopy_AsksForThePassword_WrongOneIsReported()
        {
            // The offline copy carries the same key form as Access and is written into the
            // package.
            var offline = new MediaOfflineInformation(new UserAccountInfo { UserPrincipalName = "alice@example.com" }, new DEMOffline(),
                new MediaId { MediaGuid = Guid.NewGuid() }, Secret.FromByteArray(new byte[] { 0x10 }.Concat(Key).ToArray()), new MediaProperties());
            WritePackage(offline: offline);
            // An unreachable server plus the offline extension leads to the password view.
            _server = r => throw new WebException("down");

            var access = Open<SdxOfflineAccessViewModel>();
            Assert.Equal("JD-1", access.LabelPackage);
            access.Password = "guess";
            access.AccessPackageCommand.Execute(access);

            // A wrong password keeps the same view instance, sets a note and reports nothing done.
            Assert.Same(access, _states.Last());
            Assert.False(string.IsNullOrEmpty(access.LabelNote));
            Assert.False(_done.Any());
        }

        [Fact]
        public void MissingFile_ShowsTheError()
        {
            // The path no longer exists, so opening fails into the error view, which is reported
            // as unsuccessful.
            File.Delete(_path);

            var error = Open<SdxErrorViewModel>();

            Assert.False(string.IsNullOrEmpty(error.Message));
            Assert.False(_done.Single().Success);
        }

        [Fact]
        public void Version_ShowsTwoDigitMinor()
        {
            // The minor part is padded to two digits (3 becomes 03); the other parts are printed
            // unchanged.
            Assert.Equal("24.03.112.7", new Version(24, 3, 112, 7).ToModernDateFormat());
        }
    }
}
