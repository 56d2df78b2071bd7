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
            var wrapper = Compose("bob@example.com");
            wrapper.RefreshDefaultSecurityClassificationId();
            var item = (MailItem)wrapper.Item;
            item.SendUsingAccount = new Account("alice@example.com");
            var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "q3");
            item.Attachments.Add(file);
            SignedInSession.Wait(() => wrapper.MailContext.MailCompositionContainer.Container.Root.Entries.Any());
            typeof(SdxMailItemWrapper).GetProperty(nameof(wrapper.IsSendPressed)).SetValue(wrapper, true);

            // The plain-text route's two steps, registered as the add-in registers them (the shared fixture leaves them out).
            using (var scope = _f.Container.BeginLifetimeScope(b =>
            {
                b.RegisterType<ValidateLftBackingFile>().Named<IPipelineValidator>(nameof(ValidateLftBackingFile));
                b.RegisterType<ReplaceLocalBackingFilePipelineOperation>().Named<IPipelineOperation>(nameof(ReplaceLocalBackingFilePipelineOperation)).As<IPipelineOperation>()
                    .InstancePerLifetimeScope().OnActivated(e => e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateLftBackingFile))));
                b.RegisterType<ApplyDemTextParametersSubjectPipelineOperation>().Named<IPipelineOperation>(nameof(ApplyDemTextParametersSubjectPipelineOperation)).As<IPipelineOperation>()
                    .InstancePerLifetimeScope();
            }))
            try
            {
                var executor = scope.ResolveNamed<IPipelineOperationExecutor>("SendPipelineExecutor");
                executor.WithConfiguredContext(wrapper.MailContext);
                Assert.True(executor.EnrichContext(typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false)
                    .Select(a => scope.ResolveNamed<IPipelineEnricher>(((PipelineEnricherAttribute)a).Name)).ToList() as IList<IPipelineEnricher>));
                var run = System.Threading.Tasks.Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new SynchronizationContext()); return executor.RunPipelineOperation(); });
                Assert.True(run.Wait(TimeSpan.FromSeconds(60)));
                Assert.True(run.Result.HasValue);
            }
            finally
            {
                File.Delete(file);
            }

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
