using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using OutlookStandIn;
using Xunit;

/// <summary>New mails (no reply, so no PR_IN_REPLY_TO_ID) under the mechanisms the server names by their wire names.</summary>
[Collection("add-in")]
public sealed class SendMechanismTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;

    public SendMechanismTests(SendFixture fixture) => _f = fixture;

    [Fact]
    public void NewMail_UnderEmailPlainText_TakesThePlainTextRoute_KeepsItsFilesAndGetsTheDemSubject()
    {
        var plain = new DataExchangeMechanism { Id = "plain", Type = DEMType.EmailPlainText, Configuration = new EmailPlainText_DEMConfiguration() };
        _f.UnderPolicy(plain, new DEMText { TextId = "@EmailPlainText", SubjectTemplate = "[plain] [[DESCRIPTION]]", Text = "", TextHtml = "" }, () =>
        {
            var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "q3");
            var wrapper = _f.ComposeWithFile(file);
            var item = (MailItem)wrapper.Item;

            using (var scope = _f.Container.BeginLifetimeScope())
            try { SendFixture.Send(scope, wrapper); }
            finally { File.Delete(file); }

            // The mail goes as it is, its file attached as itself, under the mechanism's subject, saved as client-processed.
            Assert.Equal(Path.GetFileName(file), item.Attachments.Cast<Attachment>().Single().FileName);
            Assert.Equal("[plain] Quarterly", item.Subject);
            Assert.Equal("figures", item.Body);
            Assert.EndsWith("labelID=secret; processed=1", (string)item.PropertyAccessor.GetProperty(
                "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/" + (string)_f.Container.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IEmailSendSettings>().XSwitchHeader));
            Assert.NotNull(item.EntryID);
        });
    }

    [Fact]
    public void NewMail_UnderEmailPlainText_WithALargeFileAttached_SendsTheOriginalFileOnce()
    {
        var plain = new DataExchangeMechanism { Id = "plain", Type = DEMType.EmailPlainText, Configuration = new EmailPlainText_DEMConfiguration() };
        _f.UnderPolicy(plain, new DEMText { TextId = "@EmailPlainText", SubjectTemplate = "[plain] [[DESCRIPTION]]", Text = "", TextHtml = "" }, () =>
        {
            var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "q3");
            var wrapper = _f.Compose("bob@example.com");
            wrapper.RefreshDefaultSecurityClassificationId();
            var item = (MailItem)wrapper.Item;
            item.SendUsingAccount = new Account("alice@example.com");
            // As the large-file pane attaches a file: a placeholder that names it.
            wrapper.AttachmentsViewModel.AddLftAttachment(file);

            using (var scope = _f.Container.BeginLifetimeScope())
            try { SendFixture.Send(scope, wrapper); }
            finally { File.Delete(file); }

            // The placeholder has made way for the file itself, attached once.
            Assert.Equal(new[] { Path.GetFileName(file) }, item.Attachments.Cast<Attachment>().Select(a => a.FileName));
        });
    }

    [Fact]
    public void NewMail_WithAFileUnderServerUpload_UploadsItsPackage_AndItsLargeFileTaskRunsOnceTheUploadCompletes_ThenLeaves()
    {
        using (var server = new UploadServer())
        {
            var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri(server.Url + "lft/") }, PackageFilenameTemplate = "[[label]]-[[sguid]].switch" };
            var upload = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
            _f.UnderPolicy(upload, new DEMText { TextId = "@ServerUpload", Text = "Download it.", TextHtml = "<p>Download it.</p>" }, () =>
            {
                var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".bin");
                var bytes = Enumerable.Range(0, 3 << 20).Select(i => (byte)(i * 31 + (i >> 12))).ToArray();
                File.WriteAllBytes(file, bytes);
                var package = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N") + ".switch");
                var wrapper = _f.ComposeWithFile(file);
                var item = (MailItem)wrapper.Item;
                // Outlook online to Exchange, where the add-in reads the saved mail's MIME through Redemption: the host's store gets each saved copy.
                ((Microsoft.Office.Interop.Outlook.ItemEvents_10_Event)item).AfterWrite += () => new Redemption.RDOSession { MAPIOBJECT = _f.Outlook.Session.MAPIOBJECT }
                    .AddMessage(new Redemption.RDOMail { EntryID = item.EntryID, Subject = item.Subject, Body = item.Body, Recipients = { new Redemption.RDORecipient { Name = "bob", SMTPAddress = "bob@example.com", Type = 1 } } });
                var mode = _f.Outlook.Session.ExchangeConnectionMode;
                _f.Outlook.Session.ExchangeConnectionMode = Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode.olOnline;
                var tasks = _f.Container.Resolve<Obrabex.Libraries.TaskManager.ITaskManager>();

                // The packagers resolve their services through BasePackager.Locator, which the first container built in this process took.
                using (var scope = _f.Container.BeginLifetimeScope())
                {
                    var packagers = Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator;
                    Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = new AutofacServiceLocator(scope);
                    try
                    {
                        // The send takes the large-file route: it leaves the upload task and the large-file task in the task manager.
                        SendFixture.Send(scope, wrapper);

                        // The upload task writes its package first; the file-type lookup it makes for each file (shell32) is Windows-only, so here it
                        // fails there, and is resumed with its package written, as a task that had written it resumes.
                        var uploadTask = (UploadEmailTask)tasks.Find(t => t is UploadEmailTask);
                        SignedInSession.Wait(() => uploadTask.State == Obrabex.Libraries.TaskManager.TaskState.Failed);
                        // Until its upload task completes, the large-file task waits in the task manager.
                        var largeFileTask = (OutlookLargeFileTask)tasks.Find(t => t is OutlookLargeFileTask);
                        Assert.Equal(uploadTask.Id, largeFileTask.Id);
                        Assert.False(largeFileTask.ShouldRun());
                        File.WriteAllBytes(package, bytes);
                        (uploadTask.ContainerFile, uploadTask.ContainerHash) = (package, Obrabex.Common.Crypto.CryptoFactory.CreateMD5().ComputeHash(bytes));
                        _f.Container.Resolve<IEsiSession>().Tasks().Start(uploadTask.Id);

                        // The package is uploaded; the upload task completes; the large-file task then runs (it makes and sends the mail: the
                        // header's registry read there is Windows-only, advapi32) and, finished, leaves the task manager.
                        server.WaitFor(1);
                        SignedInSession.Wait(() => uploadTask.State == Obrabex.Libraries.TaskManager.TaskState.Complete && tasks.Find(t => t is OutlookLargeFileTask) == null);
                        Assert.Equal("TaskStatusUploadComplete", uploadTask.Progress.Message);
                    }
                    finally
                    {
                        _f.Outlook.Session.ExchangeConnectionMode = mode;
                        Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = packagers;
                        File.Delete(file);
                        File.Delete(package);
                    }
                }
                var request = server.Received.Single();
                Assert.Matches("^/lft/A-[0-9-]+-[0-9a-f]{16}\\.switch$", request.Path);
                Assert.True(request.Complete);
                Assert.Equal(bytes, request.Body);
            });
        }
    }

    [Fact]
    public void NewMail_RecipientChange_SendsTheRbpPaneItsChangeMessage()
    {
        var wrapper = _f.Compose("");
        var messenger = _f.Container.Resolve<IMessenger>();
        var received = new List<ComposeChangeMessage>();
        // As RiskBasedProtectionViewModel listens: for this mail's id only.
        messenger.Register<ComposeChangeMessage>(this, wrapper.Id, m => { lock (received) received.Add(m); });
        try
        {
            wrapper.AddNotifier();
            ((MailItem)wrapper.Item).To = "bob@example.com";

            SignedInSession.Wait(() => { lock (received) return received.Count > 0; });
            var change = received[0].Content;
            Assert.Null(change.InReplyTo);
            Assert.Equal(wrapper.Id.ToString("N"), change.EmailIdentifier);
            Assert.Single(change.Recipients);
        }
        finally
        {
            messenger.Unregister<ComposeChangeMessage>(this);
        }
    }
}
