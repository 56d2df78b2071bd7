/*
 * Tests that build package info and create switch packages through the Fixture scope. The
 * constructor makes the packager services mock return one fixed media id and copies of one
 * generated key, and makes the plan mock return a container labelled "Label", a DLP response
 * choosing SwitchPrivate with label L1 and one tag, and mail properties with one recipient and the
 * description "Quarterly". Each test either inspects the IPackageInfo that the factory builds, or
 * calls RegisterPackage with a completor mock that runs the packager, only records the call, or
 * throws. Dispose clears BasePackager.Locator and deletes the temporary switch directory for this
 * test's id.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Moq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Creators;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Models;
using Obrabex.Libraries.SwitchPackager.Preparation;
using Obrabex.Libraries.SwitchPackager.SwitchPackages;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.PackageProcessor.Internal;
using Xunit;

namespace Obrabex.Libraries.SwitchPackager.Tests
{
    public sealed class PackagingTests : IDisposable
    {
        readonly Guid _id = Guid.NewGuid();
        readonly MediaId _mediaId = new MediaId { MediaGuid = Guid.NewGuid(), ServerName = "srv" };
        readonly Secret _key = EncryptionKeyHelper.GeneratePackedKey(EncryptionAlgorithm.Aes256Cbc);
        readonly Mock<IPackagerServices> _services = new Mock<IPackagerServices>();
        readonly Mock<IPackageProcessCompletor> _completor = new Mock<IPackageProcessCompletor>();
        readonly Mock<IPackageInfoCreationPlan> _plan = new Mock<IPackageInfoCreationPlan>();
        readonly Mock<IDlpResponse> _dlp = new Mock<IDlpResponse>();
        readonly ILifetimeScope _scope;

        public PackagingTests()
        {
            // Static, so it is cleared here and in Dispose to keep state from passing between
            // tests.
            BasePackager.Locator = null;
            _services.Setup(s => s.GetMediaId()).Returns(_mediaId);
            // The lambda returns a new copy on each call, and the reader at the end is given
            // another copy of the same key.
            _services.Setup(s => s.GetEncryptionKey(It.IsAny<KeyIdentifier>(), It.IsAny<EncryptionAlgorithm>())).Returns(() => _key.Copy());
            _scope = Fixture.Build(_completor.Object, _services.Object);
            var container = ContainerFactory.Create();
            container.MediaLabel = "Label";
            var mail = new Mock<IUserChosenMailProperties>();
            mail.Setup(m => m.Recipients).Returns(new[] { new RecipientInfo("bob@example.org", "Bob") });
            mail.Setup(m => m.MediaProperties).Returns(new MediaRestrictionProperties(DateTime.UtcNow, null, null, "Quarterly"));
            _dlp.Setup(d => d.SecurityLabelId).Returns("L1");
            _dlp.Setup(d => d.Tags).Returns(new[] { "finance" });
            _dlp.Setup(d => d.SelectedMechanism).Returns(new DataExchangeMechanism { Type = DEMType.SwitchPrivate, HashAlgorithms = DEMHashAlgorithms.SHA256, Configuration = new EmailBody_DEMConfiguration { IsMediasetUploadEnabled = true } });
            _plan.Setup(p => p.Container).Returns(container);
            _plan.Setup(p => p.DlpResponse).Returns(_dlp.Object);
            _plan.Setup(p => p.UserChosenMailProperties).Returns(mail.Object);
        }

        public void Dispose()
        {
            BasePackager.Locator = null;
            _scope.Dispose();
            var dir = Path.Combine(Path.GetTempPath(), "switch", "eswo-" + _id.ToString("N"));
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        IPackageInfo CreateInfo() => _scope.Resolve<IPackageInfoFactory>().Create(_id, _plan.Object);

        [Fact]
        public void BuildPackageInfo_TakesLabelFromPolicy_PlanValues_AndTempFile()
        {
            var info = CreateInfo();

            // The path is temp/switch/eswo-<id without dashes>/<MediaLabel>.switch, and its
            // directory already exists once the info is created.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "switch", "eswo-" + _id.ToString("N"), "Label.switch"), info.ContainerFile);
            Assert.True(Directory.Exists(Path.GetDirectoryName(info.ContainerFile)));
            // "Secret" comes from looking up the DLP label L1 in the classification policy.
            Assert.Equal("Secret", info.Properties.SecurityLabelName);
            Assert.Equal("Quarterly", info.Properties.Description);
            Assert.Equal("bob@example.org", info.Properties.RecipientList.Single().Filter);
            Assert.Equal(new[] { "finance" }, info.Properties.TagList);
            Assert.Same(_mediaId, info.MediaId);
            Assert.Equal(DEMApplication.Email, info.Application);
        }

        [Theory]
        [InlineData("plan", "PackageInfoException")]
        [InlineData("mechanism", "SwitchPackageCreatorException")]
        [InlineData("mail", "PackageInfoException")]
        public void BuildPackageInfo_RejectsIncompletePlan(string missing, string expected)
        {
            // Each case removes one input: no plan (null passed below), no selected mechanism, or
            // no mail properties.
            if (missing == "mechanism") _dlp.Setup(d => d.SelectedMechanism).Returns((DataExchangeMechanism)null);
            if (missing == "mail") _plan.Setup(p => p.UserChosenMailProperties).Returns((IUserChosenMailProperties)null);
            var factory = _scope.Resolve<IPackageInfoFactory>();

            // When nothing is thrown, Record.Exception gives null and ?. yields null, so the
            // assertion fails against the expected type name.
            Assert.Equal(expected, Record.Exception(() => factory.Create(_id, missing == "plan" ? null : _plan.Object))?.GetType().Name);
        }

        [Fact]
        public void CreatePackage_SwitchPrivate_SealsMessageBodyIntoRegisteredPackage()
        {
            var info = CreateInfo();
            // The callback really runs the packager, so the container file is written to disk.
            _completor.Setup(c => c.Process(It.IsAny<BasePackager>(), info)).Callback<BasePackager, IPackageInfo>((p, i) => p.Process(i, null, null));
            var preparer = new Mock<IEmailTypeHeaderPreparer>();
            // The preparer writes two bytes into the body stream it is given by ref; the Prepare
            // delegate exists because Moq callbacks need a matching ref signature.
            preparer.Setup(p => p.PrepareEmailBodyHeader(ref It.Ref<MemoryStream>.IsAny))
                .Callback(new Prepare((ref MemoryStream s) => s.Write(new byte[] { 72, 105 }, 0, 2)));

            _scope.Resolve<ISwitchPackageCreator>().RegisterPackage(_plan.Object, preparer.Object, info, _id);

            // After packaging, the file name carries an "Email-" prefix in front of the label.
            Assert.EndsWith("Email-Label.switch", info.ContainerFile);
            _services.Verify(s => s.Register(_mediaId, It.IsAny<MediaInfo>()));
            using (var stream = File.OpenRead(info.ContainerFile))
            {
                // Opened with the same media id, a copy of the key and the directory hash from
                // info, so the sealed MessageBody.eml can be read back and compared with the bytes
                // the preparer wrote.
                var reader = new ContainerReader(stream, new MediaAccessInfo { Id = info.MediaId, Key = _key.Copy(), DirectoryHash = info.DirectoryHash });
                using (var body = new StreamReader(reader.OpenNodeStream(reader.RootNode.FindChild("MessageBody.eml").NodeId)))
                    Assert.Equal("Hi", body.ReadToEnd());
            }
        }

        delegate void Prepare(ref MemoryStream stream);

        [Theory]
        [InlineData(DEMType.PlainText, typeof(PlainTextEmailPackager))]
        [InlineData(DEMType.AttachmentOverEmail, typeof(EmailAttachmentPackager))]
        [InlineData(DEMType.FilesCompress, null)]
        public void CreatePackage_PicksPackagerByMechanismType(DEMType type, Type packager)
        {
            var info = CreateInfo();
            // The mechanism type is changed on the created info, so the plan's SwitchPrivate
            // setting does not decide which packager is chosen.
            info.DataExchangeMechanism.Type = type;

            _scope.Resolve<ISwitchPackageCreator>().RegisterPackage(_plan.Object, null, info, _id);

            // The first check asks for exactly the expected packager type; the second counts all
            // calls, so FilesCompress must reach the completor zero times and the other types
            // once.
            _completor.Verify(c => c.Process(It.Is<BasePackager>(p => p.GetType() == packager), info), packager == null ? Times.Never() : Times.Once());
            _completor.Verify(c => c.Process(It.IsAny<BasePackager>(), It.IsAny<IPackageInfo>()), packager == null ? Times.Never() : Times.Once());
        }

        [Fact]
        public void CreatePackage_WrapsPackagerFailure()
        {
            var info = CreateInfo();
            // Any call to the completor throws an IOException, which must come out wrapped in
            // SwitchPackageCreatorException with the IOException as its inner exception.
            _completor.Setup(c => c.Process(It.IsAny<BasePackager>(), info)).Throws(new IOException("disk full"));
            _dlp.Setup(d => d.SelectedMechanism).Returns(new DataExchangeMechanism { Type = DEMType.PlainText });

            var ex = Assert.Throws<SwitchPackageCreatorException>(() => _scope.Resolve<ISwitchPackageCreator>().RegisterPackage(_plan.Object, null, info, _id));
            Assert.IsType<IOException>(ex.InnerException);
        }
    }
}
