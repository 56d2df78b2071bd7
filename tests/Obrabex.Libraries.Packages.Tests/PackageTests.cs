/*
 * Integration tests that write a real container with ContainerFactory and open it through the
 * services AddPackages registers, with the server, file access and registry provider replaced by
 * fakes. Package() must run before Access() because it stores the directory hash and the report
 * node id in fields that Access() and the assertions read. The Server fake's Answer delegate
 * decides in each test whether access is granted, refused or fails at the network level, and it
 * records the last request. Each instance gets its own temporary directory and media GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Common;
using Obrabex.Libraries.Packages.Exceptions;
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

namespace Obrabex.Libraries.Packages.Tests
{
    // A package is a 043 container written here and read back through 028's services, as AddPackages joins them.
    public sealed class PackageTests : IDisposable
    {
        /// <summary>
        /// The plain and HTML alternatives let tests check both bodies. The HTML carries a style
        /// element, onclick and a script for the sanitizer to strip.
        /// </summary>
        private const string Mime = "MIME-Version: 1.0\r\nFrom: alice@example.com\r\nTo: bob@example.com\r\nCc: carol@example.com\r\nSubject: s\r\n" +
            "Content-Type: multipart/alternative; boundary=XX\r\n\r\n--XX\r\nContent-Type: text/plain\r\n\r\nHello plain\r\n" +
            "--XX\r\nContent-Type: text/html\r\n\r\n<html><head><style>p{}</style></head><body><p onclick=\"x()\">Hello</p><script>alert(1)</script></body></html>\r\n--XX--\r\n";
        private static readonly byte[] Report = Encoding.ASCII.GetBytes("quarterly figures");
        /// <summary>
        /// Bytes 1 to 32, returned by Keys as both the data key and the header key.
        /// </summary>
        private static readonly byte[] ContainerKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "obrabex-packages-" + Guid.NewGuid().ToString("N"));
        private readonly Server _server = new Server();
        private readonly Recorder _files = new Recorder();
        private readonly Autofac.IContainer _container;
        private readonly Guid _mediaGuid = Guid.NewGuid();
        /// <summary>
        /// Both fields are set by Package() and stay valid only until the next container is built.
        /// </summary>
        private byte[] _hash;
        private uint _reportId;

        public PackageTests()
        {
            Directory.CreateDirectory(_dir);
            // The fakes are registered after AddPackages, and Autofac resolves the last
            // registration by default, so they override the library's own registrations.
            var builder = new ContainerBuilder().AddPackages();
            builder.RegisterInstance(_server).As<IRequireMediaAccessInformation>();
            builder.RegisterInstance(_files).As<IFileAccess>();
            // The viewer is looked up under the temporary directory.
            builder.RegisterInstance(new Viewer { InstallLocation = _dir }).As<IRegistryProviderFactory>();
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            Directory.Delete(_dir, true);
        }

        private sealed class Keys : IKeyRetrieval
        {
            public Secret GetDataKey(Sdx.Container.IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) => Secret.FromByteArray(ContainerKey);
            public Secret GetHeaderKey(Sdx.Container.IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) => Secret.FromByteArray(ContainerKey);
        }

        private sealed class Server : IRequireMediaAccessInformation
        {
            public Func<MediaAccessRequest, MediaAccessInfo> Answer;
            public MediaAccessRequest Last;
            /// <summary>
            /// Last is assigned before Answer runs, so the request is recorded even when Answer
            /// throws.
            /// </summary>
            public MediaAccessInfo ProvideMediaAccessInfo(MediaAccessRequest accessRequest) => Answer(Last = accessRequest);
        }

        private sealed class Recorder : IFileAccess
        {
            /// <summary>
            /// All members delegate to the real file access except Launch, which only records the
            /// command line, so no process is started.
            /// </summary>
            private readonly Common.FileAccess _real = new Common.FileAccess(new AlternativeDataFileFactory());
            public readonly List<string> Launched = new List<string>();
            public bool Exists(string filename) => _real.Exists(filename);
            public string CreateFilename(string directory, string name) => _real.CreateFilename(directory, name);
            public Stream Create(string filename) => _real.Create(filename);
            public void Launch(string filename, string args) => Launched.Add(filename + " " + args);
            public bool CreateInternetZoneIdentifier(string filename) => _real.CreateInternetZoneIdentifier(filename);
        }

        /// <summary>
        /// A single object serves as both factory and provider.
        /// </summary>
        private sealed class Viewer : IRegistryProviderFactory, IRegistryProvider
        {
            public string InstallLocation { get; set; }
            public IRegistryProvider Create() => this;
        }

        /// <summary>
        /// A prefix byte followed by the container key; the offline test also uses it as the
        /// password.
        /// </summary>
        private static Secret MediaKey() => Secret.FromByteArray(new byte[] { 0x10 }.Concat(ContainerKey).ToArray());

        private MemoryStream Package(bool message = true, MediaOfflineInformation offline = null, string mime = Mime)
        {
            var c = ContainerFactory.Create();
            c.MediaLabel = "JD-240305";
            c.SDXParameters = new SDXParameters { MediaId = _mediaGuid, OrganizationId = Guid.NewGuid(), ServerName = "server" };
            c.KeyRetrieval = new Keys();
            if (message)
                c.Root.CreateFile("MessageBody.eml", true).AddStream(null, Encoding.ASCII.GetBytes(mime), c.DefaultContentsAlgorithm);
            var report = c.Root.CreateFile("report.txt", true);
            report.AddStream(null, Report, c.DefaultContentsAlgorithm);
            _reportId = report.NodeId;
            // Offline extensions are embedded only when offline information is given.
            offline?.AddExtensions(c);
            var ms = new MemoryStream();
            c.Write(null, ms, ContainerWriteOptions.Default);
            // The hash is taken after Write, and Access() later reports it as the expected
            // directory hash.
            _hash = c.CalculateDirectoryHash(HashAlgorithmId.SHA256);
            // The bytes are copied into a new stream positioned at 0, so readers start at the
            // beginning.
            return new MemoryStream(ms.ToArray());
        }

        /// <summary>
        /// Restrictions are "Name=value" strings. The hash comes from the most recent Package()
        /// call.
        /// </summary>
        private MediaAccessInfo Access(params string[] restrictions) => new MediaAccessInfo
        {
            Key = MediaKey(),
            UserInfo = new UserAccountInfo { UserPrincipalName = "bob@example.com" },
            CreatorInfo = new CreatorInfo { EmailAddress = "alice@example.com", DisplayName = "Alice" },
            Description = "Quarterly",
            RestrictionList = restrictions.Select(r => new Restriction(r)).ToArray(),
            DirectoryHash = new HashInfo { Algorithm = DEMHashAlgorithms.SHA256, Value = _hash },
        };

        /// <summary>
        /// Builds a SOAP client fault with subcode AccessDenied, the given nested subcode, and
        /// details listing the required policy note ids.
        /// </summary>
        private static AccessDeniedException Denied(string subCode, params string[] notes) =>
            new AccessDeniedException(new SoapException("denied", SoapException.ClientFaultCode, "", "", null,
                new SoapFaultSubCode(new XmlQualifiedName("AccessDenied"), new SoapFaultSubCode(new XmlQualifiedName(subCode))), null),
                new CPFaultDetails { RequiredPolicyNotes = notes });

        private IPackageDecrypter Decrypter => _container.Resolve<IPackageDecrypter>();

        [Fact]
        public void OpenContainer_GrantedAccess_VerifiesIntegrityAndSetsRightsFromRestrictions()
        {
            // NoPrint=1 gives secure access that still permits file extraction but not
            // downloading.
            var stream = Package();
            _server.Answer = r => Access("NoPrint=1");

            var result = Decrypter.OpenContainer(stream);

            Assert.True(result.ValidateAccessRequestResult.Successful);
            Assert.Equal(_mediaGuid, _server.Last.MediaId.MediaGuid);
            Assert.Equal("JD-240305", result.MediaLabel);
            var context = result.OpenPackageContext;
            Assert.True(context.IntegrityVerified);
            Assert.True(context.SecureAccess);
            Assert.False(context.CanDownload);
            Assert.True(context.CanExtractFiles);
            Assert.Equal("Quarterly", context.Description);
            // MessageBody.eml is not listed, so only report.txt counts as an attachment.
            Assert.Equal(new[] { "report.txt" }, context.AttachmentInfo().Select(a => a.Filename));
        }

        [Fact]
        public void OpenContainer_DirectoryHashMismatch_IsReportedAsTampered()
        {
            var stream = Package();
            // A zeroed hash cannot match the container's directory hash.
            _server.Answer = r => { var a = Access(); a.DirectoryHash.Value = new byte[32]; return a; };

            Assert.Contains("tampered", Assert.Throws<ContainerCorruptedException>(() => Decrypter.OpenContainer(stream)).Message);
        }

        [Theory]
        [InlineData("AuthenticationRequired", PackageOpenExceptionReason.RequiresPolicyNotes)]
        [InlineData("PolicyBlock", PackageOpenExceptionReason.Unknown)]
        [InlineData("web", PackageOpenExceptionReason.UnableToConnect)]
        public void OpenContainer_Refusal_GivesTheReasonToAct(string failure, PackageOpenExceptionReason expected)
        {
            var stream = Package();
            // AuthenticationRequired maps to RequiresPolicyNotes, PolicyBlock to Unknown, and a
            // WebException to UnableToConnect, because this container has no offline information.
            _server.Answer = r => throw (failure == "web" ? new WebException("down") : (Exception)Denied(failure, "pn1"));

            var result = Decrypter.OpenContainer(stream);

            Assert.False(result.ValidateAccessRequestResult.Successful);
            Assert.Null(result.OpenPackageContext);
            Assert.Equal(expected, result.ValidateAccessRequestResult.PackageOpenerException.Reason);
            // Note ids are passed through only when policy notes are required.
            Assert.Equal(expected == PackageOpenExceptionReason.RequiresPolicyNotes ? new[] { "pn1" } : null, result.RequiredPolicyNoteIds);
        }

        [Fact]
        public void OpenContainer_Retry_SendsAcceptedPolicyNotes()
        {
            var stream = Package();
            // Access is granted only when the request carries pn1.
            _server.Answer = r => r.AcceptedPolicyIds?.Contains("pn1") == true ? Access() : throw Denied("AuthenticationRequired", "pn1");

            var first = Decrypter.OpenContainer(stream);
            // Passing the earlier result back sends its accepted notes with the new request.
            first.AcceptedPolicyNotes = new[] { "pn1" };
            var second = Decrypter.OpenContainer(stream, first);

            Assert.Equal(PackageOpenExceptionReason.RequiresPolicyNotes, first.ValidateAccessRequestResult.PackageOpenerException.Reason);
            Assert.True(second.ValidateAccessRequestResult.Successful);
        }

        [Fact]
        public void OpenContainer_Offline_AsksForThePasswordThenOpensWithIt()
        {
            // The offline information carries MediaKey() and its own description, both embedded in
            // the container.
            var offline = new MediaOfflineInformation(new UserAccountInfo { UserPrincipalName = "alice@example.com" }, new DEMOffline(),
                new MediaId { MediaGuid = _mediaGuid }, MediaKey(), new MediaProperties { Description = "Offline copy" });
            var stream = Package(offline: offline);
            _server.Answer = r => throw new WebException("down");

            // Once the server is unreachable, the presence of offline information changes the
            // outcome to a password request.
            var result = Decrypter.OpenContainer(stream);
            Assert.Equal(PackageOpenExceptionReason.RequestOfflinePassword, result.ValidateAccessRequestResult.PackageOpenerException.Reason);

            result.OfflinePassword = Secret.FromString("guess");
            // The same result object is updated in place; the return value is not needed.
            Decrypter.OpenContainer(stream, result);
            Assert.Equal(PackageOpenExceptionReason.InvalidPassword, result.ValidateAccessRequestResult.PackageOpenerException.Reason);
            Assert.Equal(1, result.OfflinePasswordAttempt);

            // The correct password succeeds, and the description now comes from the offline
            // properties.
            result.OfflinePassword = MediaKey();
            Decrypter.OpenContainer(stream, result);
            Assert.True(result.ValidateAccessRequestResult.Successful);
            Assert.Equal("Offline copy", result.OpenPackageContext.Description);
        }

        [Fact]
        public void MessageInformation_BuildsSanitizedMessageWithHeaderWatermarkAndAttachments()
        {
            var stream = Package();
            _server.Answer = r => Access("SDesktop=1");
            var policy = new DEMPolicy();
            // The policy text with id #Decrypted is placed into the HTML body.
            policy.Texts.Add(new DEMText { TextId = "#Decrypted", TextHtml = "<div id='notice'>Decrypted copy</div>" });

            var package = _container.Resolve<IPackageExtractor>().MessageInformation(stream, policy, "bob@example.com").DecryptedPackage;

            // The body is wrapped in a watermark div whose value begins with the viewer's address.
            Assert.StartsWith("<!DOCTYPE html>", package.HtmlBody);
            Assert.Contains("<body><div class='sdx-watermarked' data-watermark='bob@example.com ", package.HtmlBody);
            Assert.Contains("Decrypted copy", package.HtmlBody);
            Assert.Contains("Hello</p>", package.HtmlBody);
            Assert.DoesNotContain("script", package.HtmlBody);
            Assert.DoesNotContain("onclick", package.HtmlBody);
            // The plain body comes from the text/plain part.
            Assert.Equal("Hello plain", package.Body.Trim());
            Assert.Equal("bob@example.com", package.ToRecipients.Single().Address);
            Assert.Equal("carol@example.com", package.CcRecipients.Single().Address);
            // The subject comes from the access description, not from the message's own Subject
            // header.
            Assert.Equal("Quarterly", package.Subject);
            Assert.Equal("alice@example.com", package.Sender.Address);
            var attachment = package.Attachments.Single();
            // Comparing the five fields as one array shows all of them when the assertion fails.
            // The file size is widened to long first.
            Assert.Equal(new object[] { "report.txt", (long)Report.Length, ".txt", "text/plain", _reportId },
                new object[] { attachment.FileName, Convert.ToInt64(attachment.FileSize), attachment.Type, attachment.MimeType, attachment.NodeId });
        }

        [Fact]
        public void MessageInformation_WatermarksABodyWithAttributesAndNoStyleTag()
        {
            // Removing the head leaves no style tag, and the body tag becomes uppercase with an
            // attribute.
            var stream = Package(mime: Mime.Replace("<head><style>p{}</style></head><body>", "<BODY dir=\"ltr\">").Replace("</body>", "</BODY>"));
            _server.Answer = r => Access("SDesktop=1");

            var html = _container.Resolve<IPackageExtractor>().MessageInformation(stream, new DEMPolicy(), "bob@example.com").DecryptedPackage.HtmlBody;

            // The watermark style is still added, and the watermark div closes just before the
            // body end, compared without CRLF and ignoring case.
            Assert.Contains(".sdx-watermarked::before", html);
            Assert.Contains("<div class='sdx-watermarked' data-watermark='bob@example.com ", html);
            Assert.EndsWith("</div></body></html>", html.Replace("\r\n", ""), StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void MessageInformation_WithoutMessageBody_ListsOnlyTheFiles_AndErrorsBecomeResults()
        {
            // No MessageBody.eml is written, so the package holds only the report.
            var stream = Package(message: false);
            _server.Answer = r => Access();
            var extractor = _container.Resolve<IPackageExtractor>();

            var package = extractor.MessageInformation(stream, null, "bob@example.com").DecryptedPackage;
            Assert.Null(package.HtmlBody);
            Assert.Equal(new[] { "report.txt" }, package.Attachments.Select(a => a.FileName));

            // Ten zero bytes are not a container. The failure comes back as a result with reason
            // Unknown instead of an exception.
            var failed = extractor.MessageInformation(new MemoryStream(new byte[10]), null, "bob@example.com");
            Assert.Null(failed.DecryptedPackage);
            Assert.Equal(PackageOpenExceptionReason.Unknown, failed.OpenPackageResult.ValidateAccessRequestResult.PackageOpenerException.Reason);
        }

        [Fact]
        public void AttachmentActions_ExtractToFileAndDirectory_RefusedWhenSecure_SecureOpenLaunchesTheViewer()
        {
            var path = Path.Combine(_dir, "p.sdx");
            // The extraction and open calls take a file path, so the container is written to disk.
            File.WriteAllBytes(path, Package().ToArray());
            _server.Answer = r => Access();
            var open = Decrypter.OpenContainer(new MemoryStream(File.ReadAllBytes(path))).OpenPackageContext;

            var target = Path.Combine(_dir, "out.txt");
            // Results are compared by reference, so each outcome is a shared instance.
            Assert.Same(AttachmentOpenResultTypes.Success, open.ExtractAttachment(path, _reportId, target));
            Assert.Equal(Report, File.ReadAllBytes(target));
            Assert.Same(AttachmentOpenResultTypes.Success, open.ExtractAttachmentToDirectory(path, _reportId, _dir));
            Assert.Equal(Report, File.ReadAllBytes(Path.Combine(_dir, "report.txt")));
            // Node id 999 names no file in the container.
            Assert.Same(AttachmentOpenResultTypes.AttachmentNotFoundError, open.ExtractAttachment(path, 999, target));
            Assert.Equal("report.txt", open.AttachmentName(_reportId).Filename);

            // NoPrint together with view modes makes the context secure.
            _server.Answer = r => Access("NoPrint=1", "VModes=view,zoom");
            var secure = Decrypter.OpenContainer(new MemoryStream(File.ReadAllBytes(path))).OpenPackageContext;
            Assert.Same(AttachmentOpenResultTypes.SecureDocumentUnableToExtract, secure.ExtractAttachment(path, _reportId, target));
            // The viewer executable does not exist under the install location yet.
            Assert.Same(AttachmentOpenResultTypes.DocumentViewerPathNotFoundError, secure.OpenAttachment(path, _reportId, _dir));

            // An empty file is enough because Launch only records the command.
            File.WriteAllText(Path.Combine(_dir, "Obrabex.Applications.DocumentViewer.exe"), "");
            File.Delete(Path.Combine(_dir, "report.txt"));
            Assert.Same(AttachmentOpenResultTypes.Success, secure.OpenAttachment(path, _reportId, _dir));
            // Secure opening hands the container to the viewer and does not write the attachment
            // to the directory.
            Assert.False(File.Exists(Path.Combine(_dir, "report.txt")));
            var launched = _files.Launched.Single();
            // The viewer receives the quoted container path and the node id. The /kek value
            // varies, so only the prefix is checked.
            Assert.StartsWith(Path.Combine(_dir, "Obrabex.Applications.DocumentViewer.exe") + " /file \"" + path + "\" /Nodeid " + _reportId + " /kek ", launched);
            // The command line ends with the viewer's UPN and the quoted VModes value.
            Assert.EndsWith(" /upn bob@example.com /modes \"view,zoom\"", launched);
        }
    }
}
