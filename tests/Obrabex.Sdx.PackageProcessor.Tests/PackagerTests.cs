/*
 * Tests the packagers and the package opener against mocked IPackagerServices and IMailProvider.
 * Each test builds a container over a temp source file, runs a packager from PackagerFactory or a
 * FilePackager built directly, and checks the registration, the written container file and what a
 * ContainerReader reads back. The constructor installs a dictionary-backed locator in the static
 * BasePackager.Locator, and Dispose resets it together with PackageOpener.ServiceLocator. The key
 * mock and Read both use copies of one generated key, so the reader can open what the packager
 * sealed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Moq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;
using Xunit;

namespace Obrabex.Sdx.PackageProcessor.Tests
{
    public sealed class PackagerTests : IDisposable
    {
        /// <summary>
        /// A temp folder for this test instance only; Dispose deletes it with everything in it.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "pp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One AES-256-CBC key per test; callers always get _key.Copy() rather than this instance.
        /// </summary>
        readonly Secret _key = EncryptionKeyHelper.GeneratePackedKey(EncryptionAlgorithm.Aes256Cbc);
        readonly Mock<IPackagerServices> _services = new Mock<IPackagerServices>();
        readonly Mock<IMailProvider> _mail = new Mock<IMailProvider>();
        readonly MediaId _mediaId = new MediaId { MediaGuid = Guid.NewGuid(), ServerName = "srv" };

        public PackagerTests()
        {
            Directory.CreateDirectory(_dir);
            _services.Setup(s => s.GetMediaId()).Returns(_mediaId);
            // Returns takes a lambda, so every call makes a fresh copy. Only the Aes256Cbc
            // algorithm is set up.
            _services.Setup(s => s.GetEncryptionKey(It.IsAny<KeyIdentifier>(), EncryptionAlgorithm.Aes256Cbc)).Returns(() => _key.Copy());
            // Packagers look up their services through this static locator, so each test replaces
            // it before anything runs.
            BasePackager.Locator = new Locator { [typeof(IPackagerServices)] = _services.Object, [typeof(IMailProvider)] = _mail.Object };
        }

        public void Dispose()
        {
            // Both static locators are set to null: some tests point PackageOpener.ServiceLocator
            // at this test's locator.
            BasePackager.Locator = PackageOpener.ServiceLocator = null;
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The indexer can only set entries. A lookup ignores the key string and reads the
        /// dictionary directly, so an unmapped type throws KeyNotFoundException. A lookup for all
        /// instances returns a one-element array.
        /// </summary>
        sealed class Locator : ServiceLocatorImplBase
        {
            readonly Dictionary<Type, object> _map = new Dictionary<Type, object>();
            public object this[Type t] { set => _map[t] = value; }
            protected override object DoGetInstance(Type t, string key) => _map[t];
            protected override IEnumerable<object> DoGetAllInstances(Type t) => new[] { _map[t] };
        }

        sealed class Account : IRequireUserAccountInfo
        {
            public UserAccountInfo UserAccountInfo { get; } = new UserAccountInfo { UserPrincipalName = "alice@example.org", DisplayName = "Alice" };
        }

        /// <summary>
        /// Every mechanism here has the id dem1 and uses SHA256 directory hashes. Mediaset upload
        /// is on unless the caller passes false, and the upload test replaces Configuration
        /// entirely.
        /// </summary>
        static DataExchangeMechanism Dem(DEMType type, bool mediasetUpload = true) =>
            new DataExchangeMechanism { Id = "dem1", Type = type, HashAlgorithms = DEMHashAlgorithms.SHA256, Configuration = new File_DEMConfiguration { IsMediasetUploadEnabled = mediasetUpload } };

        /// <summary>
        /// Writes content to report.txt in the test folder and wraps it in a labelled container
        /// with the description Quarterly. The out subfolder named in ContainerFile is not created
        /// here.
        /// </summary>
        PackageInfo NewPackage(DataExchangeMechanism dem, string content)
        {
            string source = Path.Combine(_dir, "report.txt");
            File.WriteAllText(source, content);
            IContainer container = ContainerFactory.Create();
            container.MediaLabel = "Label";
            container.InfoProvider = new FileSystemInfoProvider();
            container.Root.CreateFile("report.txt", false).AddStream(null, source, container.DefaultContentsAlgorithm);
            return new PackageInfo(container, new MediaProperties { Description = "Quarterly" }, new Account())
            {
                DataExchangeMechanism = dem,
                ContainerFile = Path.Combine(_dir, "out", "pkg.switch"),
                Application = DEMApplication.Outlook,
            };
        }

        /// <summary>
        /// Builds the access info from the MediaId and DirectoryHash that Process set on info, plus
        /// a key copy. Call it only after processing.
        /// </summary>
        ContainerReader Read(IPackageInfo info, Stream stream) =>
            new ContainerReader(stream, new MediaAccessInfo { Id = info.MediaId, Key = _key.Copy(), DirectoryHash = info.DirectoryHash });

        [Fact]
        public void FilePackager_SealsPackage_RegistersIt_AndReaderReadsItBack()
        {
            var info = NewPackage(Dem(DEMType.FilesCompress), "secret figures");
            var packager = PackagerFactory.Create(_services.Object, info.DataExchangeMechanism, null);
            Assert.IsType<FilePackager>(packager);

            packager.Process(info, null, null);

            // The MediaId comes from the mocked GetMediaId.
            Assert.Equal(_mediaId, info.MediaId);
            Assert.Equal(DEMHashAlgorithms.SHA256, info.DirectoryHash.Algorithm);
            // The registration must report exactly one file and carry file info.
            _services.Verify(s => s.Register(_mediaId, It.Is<MediaInfo>(m => m.Contents.FilesCount == 1 && m.Contents.FileInfo != null)));
            byte[] raw = File.ReadAllBytes(info.ContainerFile);
            // The source text must not appear anywhere in the container's raw bytes.
            Assert.Equal(-1, Encoding.UTF8.GetString(raw).IndexOf("secret figures"));

            using (var stream = File.OpenRead(info.ContainerFile))
            {
                var reader = Read(info, stream);
                // VerifyIntegrity compares the container against the DirectoryHash recorded on
                // info.
                reader.VerifyIntegrity();
                Assert.True(reader.IntegrityVerified);
                Assert.Equal("Label", reader.PackageLabel);
                Assert.False(reader.IsMessage());
                var node = reader.RootNode.FindChild("report.txt");
                using (var text = new StreamReader(reader.OpenNodeStream(node.NodeId)))
                    Assert.Equal("secret figures", text.ReadToEnd());
            }
        }

        [Fact]
        public void Reader_RejectsPackageWhoseDirectoryHashDiffers()
        {
            var info = NewPackage(Dem(DEMType.FilesCompress), "abc");
            // With InvokePostProcess set to false, Register is never called, which the last check
            // confirms.
            new FilePackager(_services.Object, info.DataExchangeMechanism) { InvokePostProcess = false }.Process(info, null, null);
            // Flips the lowest bit of the first byte of the recorded hash. The reader's expected
            // hash then no longer matches the container.
            info.DirectoryHash.Value[0] ^= 1;

            using (var stream = File.OpenRead(info.ContainerFile))
                Assert.Throws<ContainerCorruptedException>(() => Read(info, stream).VerifyIntegrity());
            _services.Verify(s => s.Register(It.IsAny<MediaId>(), It.IsAny<MediaInfo>()), Times.Never);
        }

        [Fact]
        public void Cancel_DeletesPartialFile_AndRethrows()
        {
            // UpdateProgress returns true during Writing, and the test expects Process to throw
            // OperationCanceledException. It also expects no container file to be left and no
            // registration.
            var info = NewPackage(Dem(DEMType.FilesCompress), new string('x', 100000));
            var progress = new Mock<IPackagerProgress>();
            progress.Setup(p => p.UpdateProgress(PackageState.Writing, It.IsAny<long?>(), It.IsAny<long?>())).Returns(true);

            Assert.ThrowsAny<OperationCanceledException>(() => new FilePackager(_services.Object, info.DataExchangeMechanism).Process(info, progress.Object, null));
            Assert.False(File.Exists(info.ContainerFile));
            _services.Verify(s => s.Register(It.IsAny<MediaId>(), It.IsAny<MediaInfo>()), Times.Never);
        }

        [Theory]
        [InlineData(DEMApplication.Outlook, true)]
        [InlineData(DEMApplication.Edit, false)]
        public void EmailAttachmentPackager_CreatesMessageWithDemText_KeepsFileOnlyForOutlook(DEMApplication app, bool kept)
        {
            // Runs once for Outlook and once for Edit; the written file must remain only in the
            // Outlook case.
            var info = NewPackage(Dem(DEMType.EmailAttachment), "mail body");
            info.Application = app;
            info.AddRecipient("bob@example.org");
            var policy = new DEMPolicy();
            policy.Texts.Add(new DEMText { TextId = "", SubjectTemplate = "From [[SWITCHID]]: [[DESCRIPTION]]", Text = "Open [[DESCRIPTION]]", TextHtml = "<b>[[FROM.DISPLAYNAME]]</b>", AddBcc = "audit@example.org" });
            // DefaultValue.Mock makes Policies() return a mock, which Mock.Get can then configure.
            var session = new Mock<IEsiSession> { DefaultValue = DefaultValue.Mock };
            Mock.Get(session.Object.Policies()).Setup(p => p.GetDemPolicy()).Returns(policy);
            Mock.Get(session.Object.Policies()).Setup(p => p.UserAccountInfo).Returns(new Account().UserAccountInfo);

            PackagerFactory.Create(_services.Object, info.DataExchangeMechanism, session.Object).Process(info, null, session.Object);

            // The packager moves the container to the same folder with an Email-Att- prefix and
            // updates ContainerFile to match.
            string file = Path.Combine(_dir, "out", "Email-Att-pkg.switch");
            Assert.Equal(file, info.ContainerFile);
            // The expected argument order is media id, recipients, bcc, subject, HTML body, text
            // body, file. The bcc address comes from the policy's AddBcc.
            _mail.Verify(m => m.CreateMessage(_mediaId, It.Is<RecipientInfo[]>(r => r.Single().Filter == "bob@example.org"), "audit@example.org",
                "From alice@example.org: Quarterly", "<b>Alice</b>", "Open Quarterly", file));
            Assert.Equal(kept, File.Exists(file));
            _services.Verify(s => s.Register(_mediaId, It.IsAny<MediaInfo>()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlainTextEmailPackager_RegistersOnlyWhenMediasetUploadEnabled(bool enabled)
        {
            var info = NewPackage(Dem(DEMType.PlainTextEmailPackage, enabled), "plain");
            // MediaId is set before processing, and the registration check looks for this same id.
            info.MediaId = _mediaId;

            PackagerFactory.Create(_services.Object, info.DataExchangeMechanism, null).Process(info, null, null);

            // No container file remains, whether mediaset upload is on or off.
            Assert.False(File.Exists(info.ContainerFile));
            _services.Verify(s => s.Register(_mediaId, It.IsAny<MediaInfo>()), enabled ? Times.Once() : Times.Never());
        }

        [Fact]
        public void UploadPackager_StartsUploadWithExpandedDownloadUrl_WithoutRegistering()
        {
            var location = new UploadLocation { Server = new ServerLocation { UriString = "https://up.example.org/" }, DownloadUrlTemplate = "https://dl.example.org/", PackageFilenameTemplate = "[[label]]-[[mediaid]].switch" };
            var dem = Dem(DEMType.WebUploadCompress);
            dem.Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location };
            var info = NewPackage(dem, "upload me");
            var session = new Mock<IEsiSession> { DefaultValue = DefaultValue.Mock };
            Mock.Get(session.Object.Policies()).Setup(p => p.UserAccountInfo).Returns(new Account().UserAccountInfo);
            PackageUploadInfo upload = null;
            // Captures the PackageUploadInfo handed to StartUpload, so the test can inspect the
            // container file and location it carries.
            _services.Setup(s => s.StartUpload(It.IsAny<MediaInfo>(), It.IsAny<PackageUploadInfo>())).Callback<MediaInfo, PackageUploadInfo>((m, u) => upload = u);

            PackagerFactory.Create(_services.Object, dem, session.Object).Process(info, null, session.Object);

            Assert.Equal(info.ContainerFile, upload.ContainerFile);
            Assert.Same(location, upload.Location);
            Assert.Equal("https://dl.example.org/Label-" + _mediaId.MediaGuid.ToString("N") + ".switch", info.Properties.DownloadUrl);
            // UploadUrl is the server location's UriString, unchanged.
            Assert.Equal("https://up.example.org/", info.Contents.UploadUrl);
            _services.Verify(s => s.Register(It.IsAny<MediaId>(), It.IsAny<MediaInfo>()), Times.Never);
        }

        [Fact]
        public void PackageOpener_OpensSealedPackageAnonymously_AndVerifiesIt()
        {
            var info = NewPackage(Dem(DEMType.FilesCompress), "for bob");
            new FilePackager(_services.Object, info.DataExchangeMechanism).Process(info, null, null);
            MediaAccessRequest request = null;
            // The callback records the request the opener sends. The reply carries the sealed
            // package's id, its hash, a key copy and the description Quarterly.
            _services.Setup(s => s.AccessPackage(It.IsAny<MediaAccessRequest>(), true)).Callback<MediaAccessRequest, bool>((r, a) => request = r)
                .Returns(() => new MediaAccessInfo { Id = info.MediaId, Key = _key.Copy(), DirectoryHash = info.DirectoryHash, Description = "Quarterly" });
            // The opener resolves its services through its own static locator, so it is pointed at
            // the packagers' one.
            PackageOpener.ServiceLocator = BasePackager.Locator;
            var opener = new PackageOpener(null);
            var states = new List<ContainerOpenState>();
            // Records the opener's State at each change, in order.
            opener.StateChanged += (o, e) => states.Add(opener.State);

            using (var stream = File.OpenRead(info.ContainerFile))
            using (var context = new OpenPackageContext { AttemptAnonymousAccess = true })
            {
                var reader = (ContainerReader)opener.OpenContainer(stream, context);
                Assert.Equal(_mediaId.MediaGuid, request.MediaId.MediaGuid);
                Assert.True(reader.IntegrityVerified);
                Assert.Equal("Quarterly", reader.Subject);
                Assert.Equal(1, reader.FileCount);
            }
            // The last two states must be anonymous access and then container verification.
            Assert.Equal(new[] { ContainerOpenState.AccessingAnonymous, ContainerOpenState.VerifyingContainer }, states.Skip(states.Count - 2).ToArray());
        }

        [Fact]
        public void PackageOpener_MapsNetworkFailureToUnableToConnect()
        {
            var info = NewPackage(Dem(DEMType.FilesCompress), "x");
            new FilePackager(_services.Object, info.DataExchangeMechanism) { InvokePostProcess = false }.Process(info, null, null);
            // A WebException from AccessPackage should surface as a PackageOpenerException with
            // the reason UnableToConnect.
            _services.Setup(s => s.AccessPackage(It.IsAny<MediaAccessRequest>(), true)).Throws(new System.Net.WebException("down"));
            PackageOpener.ServiceLocator = BasePackager.Locator;

            using (var stream = File.OpenRead(info.ContainerFile))
            using (var context = new OpenPackageContext { AttemptAnonymousAccess = true })
            {
                var ex = Assert.Throws<PackageOpenerException>(() => new PackageOpener(null).OpenContainer(stream, context));
                Assert.Equal(PackageOpenExceptionReason.UnableToConnect, ex.Reason);
            }
        }
    }
}
