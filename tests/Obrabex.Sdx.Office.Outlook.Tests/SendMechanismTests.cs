using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Attributes;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators;
using Obrabex.Sdx.Office.Outlook.Pipeline;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using OutlookStandIn;
using Xunit;

/// <summary>New mails (no reply, so no PR_IN_REPLY_TO_ID) under the mechanisms the server names by their wire names.</summary>
[Collection("add-in")]
public sealed class SendMechanismTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;
    private readonly Application _outlook;

    public SendMechanismTests(AddInFixture addIn, SendFixture fixture)
    {
        _f = fixture;
        _outlook = (Application)addIn.AddIn.Application;
    }

    private SdxMailItemWrapper Compose(string to)
    {
        var item = (MailItem)_outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
        item.Subject = "Quarterly";
        item.Body = "figures";
        item.To = to;
        var c = _f.Container;
        return (SdxMailItemWrapper)new SdxMailItemWrapper(c.Resolve<IMediaInfoProvider>(), c.Resolve<IEsiSession>(), c.Resolve<IPolicyProvider>())
            .WithItem(item).WithLifetimeContext(c.Resolve<IMailLifetime>().CreateOutlookContext());
    }

    /// <summary>A new mail to bob with the file attached, its send pressed (as OnItemSend marks it).</summary>
    private SdxMailItemWrapper ComposeWithFile(string file)
    {
        var wrapper = Compose("bob@example.com");
        wrapper.RefreshDefaultSecurityClassificationId();
        var item = (MailItem)wrapper.Item;
        item.SendUsingAccount = new Account("alice@example.com");
        item.Attachments.Add(file);
        SignedInSession.Wait(() => wrapper.MailContext.MailCompositionContainer.Container.Root.Entries.Any());
        typeof(SdxMailItemWrapper).GetProperty(nameof(wrapper.IsSendPressed)).SetValue(wrapper, true);
        return wrapper;
    }

    /// <summary>SendMail's run in the mail's scope, on a thread with a SynchronizationContext, as OnItemSend runs it.</summary>
    private static void Send(ILifetimeScope scope, SdxMailItemWrapper wrapper)
    {
        var executor = scope.ResolveNamed<IPipelineOperationExecutor>("SendPipelineExecutor");
        executor.WithConfiguredContext(wrapper.MailContext);
        Assert.True(executor.EnrichContext(typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false)
            .Select(a => scope.ResolveNamed<IPipelineEnricher>(((PipelineEnricherAttribute)a).Name)).ToList() as IList<IPipelineEnricher>));
        var run = System.Threading.Tasks.Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new SynchronizationContext()); return executor.RunPipelineOperation(); });
        Assert.True(run.Wait(TimeSpan.FromSeconds(60)) && run.Result.HasValue);
    }

    /// <summary>The server's DEM policy is this one mechanism while the action runs, then the fixture's own again.</summary>
    private void UnderPolicy(DataExchangeMechanism mechanism, DEMText text, Action action)
    {
        var session = _f.Container.Resolve<IEsiSession>();
        SendFixture.DemPolicy = new DEMPolicy { Mechanisms = { mechanism }, Texts = { text } };
        try
        {
            session.Policies().Synchronise();
            Assert.Equal(mechanism.Type, session.Policies().GetDemPolicy().Mechanisms.Single().Type);
            action();
        }
        finally
        {
            SendFixture.DemPolicy = null;
            session.Policies().Synchronise();
        }
    }

    [Fact]
    public void NewMail_UnderEmailPlainText_TakesThePlainTextRoute_KeepsItsFilesAndGetsTheDemSubject()
    {
        var plain = new DataExchangeMechanism { Id = "plain", Type = DEMType.EmailPlainText, Configuration = new EmailPlainText_DEMConfiguration() };
        UnderPolicy(plain, new DEMText { TextId = "@EmailPlainText", SubjectTemplate = "[plain] [[DESCRIPTION]]", Text = "", TextHtml = "" }, () =>
        {
            var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "q3");
            var wrapper = ComposeWithFile(file);
            var item = (MailItem)wrapper.Item;

            // The plain-text route's two steps, registered as the add-in registers them (the shared fixture leaves them out).
            using (var scope = _f.Container.BeginLifetimeScope(b =>
            {
                b.RegisterType<ValidateLftBackingFile>().Named<IPipelineValidator>(nameof(ValidateLftBackingFile));
                b.RegisterType<ReplaceLocalBackingFilePipelineOperation>().Named<IPipelineOperation>(nameof(ReplaceLocalBackingFilePipelineOperation)).As<IPipelineOperation>()
                    .InstancePerLifetimeScope().OnActivated(e => e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateLftBackingFile))));
                b.RegisterType<ApplyDemTextParametersSubjectPipelineOperation>().Named<IPipelineOperation>(nameof(ApplyDemTextParametersSubjectPipelineOperation)).As<IPipelineOperation>()
                    .InstancePerLifetimeScope();
            }))
            try { Send(scope, wrapper); }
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
    public void NewMail_WithAFileUnderServerUpload_UploadsItsPackage_AndItsLargeFileTaskRunsOnceTheUploadCompletes_ThenLeaves()
    {
        using (var server = new UploadServer())
        {
            var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri(server.Url + "lft/") }, PackageFilenameTemplate = "[[label]]-[[sguid]].switch" };
            var upload = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
            UnderPolicy(upload, new DEMText { TextId = "@ServerUpload", Text = "Download it.", TextHtml = "<p>Download it.</p>" }, () =>
            {
                var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".bin");
                var bytes = Enumerable.Range(0, 3 << 20).Select(i => (byte)(i * 31 + (i >> 12))).ToArray();
                File.WriteAllBytes(file, bytes);
                var package = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N") + ".switch");
                var wrapper = ComposeWithFile(file);
                var item = (MailItem)wrapper.Item;
                // Outlook online to Exchange, where the add-in reads the saved mail's MIME through Redemption: the host's store gets each saved copy.
                ((Microsoft.Office.Interop.Outlook.ItemEvents_10_Event)item).AfterWrite += () => new Redemption.RDOSession { MAPIOBJECT = _outlook.Session.MAPIOBJECT }
                    .AddMessage(new Redemption.RDOMail { EntryID = item.EntryID, Subject = item.Subject, Body = item.Body, Recipients = { new Redemption.RDORecipient { Name = "bob", SMTPAddress = "bob@example.com", Type = 1 } } });
                var mode = _outlook.Session.ExchangeConnectionMode;
                _outlook.Session.ExchangeConnectionMode = Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode.olOnline;
                var tasks = _f.Container.Resolve<Obrabex.Libraries.TaskManager.ITaskManager>();

                // The large-file route's steps and the connection factory, registered as the add-in registers them (the shared fixture leaves them out).
                using (var scope = _f.Container.BeginLifetimeScope(b =>
                {
                    foreach (var step in new[] { typeof(PrepareServerUploadOperation), typeof(CreateMessageBodyOperation), typeof(SetDownloadUrlOperation), typeof(UploadEmailTaskOperation),
                                 typeof(CreateOutlookLargeFileTaskOperation), typeof(LftAddInlineAttachmentsOperation), typeof(LftSendOperation) })
                        b.RegisterType(step).Named<IPipelineOperation>(step.Name).As<IPipelineOperation>().InstancePerLifetimeScope();
                    b.Register(c => new Obrabex.Libraries.Transfers.ConnectionFactory(c.Resolve<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory>().Create<Obrabex.Libraries.Transfers.Logging.TraceEventIds>("Sdx.Transfers")))
                        .As<Obrabex.Libraries.Transfers.IConnectionFactory>().SingleInstance();
                    b.RegisterType<RbpPaneModel>().As<Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract.IRiskBasedProtectionViewModel>();
                }))
                {
                    var locator = new AutofacServiceLocator(scope);
                    var (current, packagers, wrappers) = (CommonServiceLocator.ServiceLocator.Current, Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator, SdxMailItemWrapper.ServiceLocator);
                    CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => locator);
                    Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = OutlookLargeFileTask.ServiceLocator = SdxMailItemWrapper.ServiceLocator = locator;
                    try
                    {
                        // The send takes the large-file route: it leaves the upload task and the large-file task in the task manager.
                        Send(scope, wrapper);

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
                        _outlook.Session.ExchangeConnectionMode = mode;
                        CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => current);
                        (Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator, SdxMailItemWrapper.ServiceLocator, OutlookLargeFileTask.ServiceLocator) = (packagers, wrappers, null);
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

    /// <summary>The RBP pane's model that the large-file task gives the mail it sends: the add-in's own holds WPF types (brushes), which Mono cannot load.</summary>
    private sealed class RbpPaneModel : Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract.IRiskBasedProtectionViewModel
    {
        public Guid Id { get; set; }
        public Obrabex.Sdx.Rbp.Client.Models.OpinionRiskLevel RiskLevel => default;
        public string EmailIdentifier => Id.ToString("N");
        public void Cleanup() { }
    }

    [Fact]
    public void NewMail_RecipientChange_SendsTheRbpPaneItsChangeMessage()
    {
        var wrapper = Compose("");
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
