using Obrabex.Sdx.ClientServer.CSLib.Tests;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Obrabex.Libraries.MachineEnvironments;
using Registry = Microsoft.Win32.Registry;
using Obrabex.Common.Crypto;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Attributes;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using OutlookStandIn;
using Xunit;
using Obrabex.Libraries.Core.Functional;
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;

/// <summary>The add-in's container as its start builds it (<see cref="StartFixture"/>), its session signed in against a SOAP listener on 127.0.0.1,
/// and what the send tests share: a new mail, its send, the server's DEM policy.</summary>
public sealed class SendFixture : IDisposable
{
    private const string Upn = "alice@example.com";
    private readonly string _home = Path.Combine(Path.GetTempPath(), "outlook-send-" + Guid.NewGuid().ToString("N"));
    private readonly SoapServer _server = new SoapServer((op, request) => Answer(op));
    private readonly StartFixture _start;
    public readonly Application Outlook;

    public SendFixture(AddInFixture addIn)
    {
        Outlook = (Application)addIn.AddIn.Application;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        // Replaced, as Mono can't run them: the GUI DLP coordinator and the progress dialog (the start leaves AnalysisLauncher out).
        _start = new StartFixture(b =>
        {
            b.Register(c => new PromptFreeCoordinator(c.ResolveNamed<IDlpMessageCoordinator>("DlpBackgroundCoordinator"))).Named<IDlpMessageCoordinator>("DlpGuiCoordinator").SingleInstance();
            b.RegisterType<ProgressDialog>().As<IAnalysisLauncher>();
        });
        var session = Container.Resolve<IEsiSession>();
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Url;
        Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
            Secret.FromString(SignedInSession.Token(Upn, "Refresh", 60)).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
        // The session is one per process: another class may have ended its connectivity thread, so the sign-in is also run here.
        session.Perform().Authentication(Upn).Perform().AuthenticationAndWait();
        SignedInSession.Wait(() => session.SessionStatus().IsSignedIn && session.SessionStatus().IsConnected && Container.Resolve<ITaskManager>().IsRunning());
    }

    public IContainer Container => _start.Container;

    /// <summary>A new mail from the host's Outlook, wrapped as the add-in wraps it.</summary>
    internal SdxMailItemWrapper Compose(string to)
    {
        var item = (MailItem)Outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
        item.Subject = "Quarterly";
        item.Body = "figures";
        item.To = to;
        return (SdxMailItemWrapper)new SdxMailItemWrapper(Container.Resolve<IMediaInfoProvider>(), Container.Resolve<IEsiSession>(), Container.Resolve<IPolicyProvider>())
            .WithItem(item).WithLifetimeContext(Container.Resolve<IMailLifetime>().CreateOutlookContext());
    }

    /// <summary>A new mail to bob with the file attached, its send pressed: Outlook's ItemSend handler (OnItemSend) marks the send first,
    /// so attachment changes then leave the package alone.</summary>
    internal SdxMailItemWrapper ComposeWithFile(string file)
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

    /// <summary>SendMail's run behind the progress dialog, in the given scope: the executor gets the context and enrichers, then runs the queue,
    /// on a thread with a SynchronizationContext, as OnItemSend installs one; it succeeds, or fails where <paramref name="succeeds"/> is false.</summary>
    internal static Optional.Option<SuccessResult, CancelResult> Send(ILifetimeScope scope, SdxMailItemWrapper wrapper, bool succeeds = true)
    {
        var executor = scope.ResolveNamed<IPipelineOperationExecutor>("SendPipelineOperationExecutor");
        executor.WithConfiguredContext(wrapper.MailContext);
        Assert.True(executor.EnrichContext(typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false)
            .Select(a => scope.ResolveNamed<IPipelineEnricher>(((PipelineEnricherAttribute)a).Name)).ToList() as IList<IPipelineEnricher>));
        var run = System.Threading.Tasks.Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new SynchronizationContext()); return executor.RunPipelineOperation(); });
        Assert.True(run.Wait(TimeSpan.FromSeconds(60)) && run.Result.HasValue == succeeds);
        return run.Result;
    }

    /// <summary>The server's DEM policy is this one mechanism while the action runs, then the fixture's own again.</summary>
    public void UnderPolicy(DataExchangeMechanism mechanism, DEMText text, Action action)
    {
        var session = Container.Resolve<IEsiSession>();
        DemPolicy = new DEMPolicy { Mechanisms = { mechanism }, Texts = { text } };
        try
        {
            session.Policies().Synchronise();
            Assert.Equal(mechanism.Type, session.Policies().GetDemPolicy().Mechanisms.Single().Type);
            action();
        }
        finally
        {
            DemPolicy = null;
            session.Policies().Synchronise();
        }
    }

    private string Url => _server.Url;

    private static string Encoded(string id, Policy policy) =>
        $"<EncodedPolicy><PolicyType>{Policy.GetPolicyTypeFromType(policy.GetType())}</PolicyType><Id>{id}</Id><Data>{Convert.ToBase64String(policy.Serialize())}</Data></EncodedPolicy>";

    private static string Answer(string op)
    {
        switch (op)
        {
            case "Ping": return SoapServer.Result(op, "pong");
            case "GetToken": return SoapServer.Result(op, SignedInSession.Token(Upn, "Full", 10));
            case "Synchronize":
                var labels = new ClassificationPolicy { DefaultEmailLabelId = "secret", Labels = new List<SecurityLabel> { new SecurityLabel { Id = "secret", Name = "Secret", ShowInEmailClient = true } } };
                return SoapServer.Result(op, $"<Version><AccountVersion>a1</AccountVersion></Version><TimeStampUtc>{DateTime.UtcNow:o}</TimeStampUtc>" +
                       $"<RefreshAfterUtc>{DateTime.UtcNow.AddHours(1):o}</RefreshAfterUtc><NewPolicies>{Encoded("c1", labels)}{Encoded("d1", DemPolicy ?? Dem())}{Encoded("t1", new ThreatProtection())}</NewPolicies>" +
                       $"<MustChangePassword>false</MustChangePassword><AccountInformation xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:type=\"UserRegistrationInfo\"><DisplayName>Alice</DisplayName><UserPrincipalName>{Upn}</UserPrincipalName></AccountInformation>");
            default: return SoapServer.Fault("InternalError", "no");
        }
    }

    /// <summary>The DEM policy the server sends while UnderPolicy runs; Dem() otherwise.</summary>
    private static DEMPolicy DemPolicy;

    /// <summary>One email-attachment mechanism and no rule that asks the user: the selection needs no prompt.</summary>
    private static DEMPolicy Dem()
    {
        var dem = new DEMPolicy();
        dem.Mechanisms.Add(new DataExchangeMechanism { Id = "att", Type = DEMType.EmailAttachment, Configuration = new Email_DEMConfiguration() });
        dem.Texts.Add(new DEMText { TextId = "@EmailAttachment", SubjectTemplate = "[[DESCRIPTION]]", Text = "Open [[MEDIALABEL]].", TextHtml = "<p>Open [[MEDIALABEL]].</p>" });
        return dem;
    }

    /// <summary>The GUI coordinator where no prompt is due: its ResolveDemHandler hands the choice to WPF's dispatcher (Dispatcher.Invoke(Action), missing
    /// in Mono), so the DEM rules run through the background coordinator and the mechanism is chosen as that choice does, by SelectionStrategyFactory.</summary>
    private sealed class PromptFreeCoordinator : IDlpMessageCoordinator
    {
        private readonly IDlpMessageCoordinator _rules;
        public PromptFreeCoordinator(IDlpMessageCoordinator rules) => _rules = rules;

        public Optional.Option<DlpProcessingResult, Exception> DoDlpProcessing(DlpProcessingParameters parameters) => _rules.DoDlpProcessing(parameters).Map(r =>
            new DlpProcessingResult(r.DemInfo.Bind(d => Maybe<DemInfo>.Some(SelectionStrategyFactory.StrategyFor(d.ActiveDemInfo).GenerateDemInfo())), r.ExpansionResults));
    }

    /// <summary>The progress dialog the send pipeline's user interface runs the send behind: the add-in's own (AnalysisLauncher) holds 015's
    /// ThrobberDialog, a WPF window, which Mono cannot load. The tests run the send's queue themselves (Send), so nothing launches it.</summary>
    private sealed class ProgressDialog : IAnalysisLauncher
    {
        public void ConfigureAnalysis(AnalysisLauncher.Job job) => throw new NotSupportedException();
        public object Launch(IntPtr ownerWindow) => throw new NotSupportedException();
        public void Hide() { }
    }

    public void Dispose()
    {
        _start.Dispose();
        _server.Dispose();
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }
}

[Collection("add-in")]
public sealed class SendTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;

    public SendTests(SendFixture fixture) => _f = fixture;

    /// <summary>Sets an HKLM Switch value while the action runs, then leaves HKLM as it was (a Switch key makes a sign-in reload the server from it).</summary>
    private static void WithMachineValue(string name, object value, Action action)
    {
        const string machineSwitch = @"Software\Wow6432Node\Obrabex\Switch";
        var existed = Registry.LocalMachine.OpenSubKey(machineSwitch) != null;
        using (var key = Registry.LocalMachine.CreateSubKey(machineSwitch)) key.SetValue(name, value);
        try { action(); }
        finally
        {
            if (existed) using (var key = Registry.LocalMachine.OpenSubKey(machineSwitch, true)) key.DeleteValue(name);
            else Registry.LocalMachine.DeleteSubKeyTree(machineSwitch);
        }
    }

    [Fact]
    public void GatewaySend_ValidatesThenMarksTheMailForTheGateway_WithHeaderCategoryAndSave()
    {
        WithMachineValue("GatewayAddress", "gateway.example.com", () =>
        {
            var wrapper = _f.Compose("bob@example.com");
            wrapper.RefreshDefaultSecurityClassificationId();
            var item = (MailItem)wrapper.Item;

            var validation = wrapper.MailContext.ValidateForSend();
            Assert.True(validation.IsSuccess && validation.Value.ShouldPipelineSend);
            SendFixture.Send(_f.Container, wrapper);

            var header = (string)item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/" + (string)_f.Container.Resolve<IEmailSendSettings>().XSwitchHeader);
            // The gateway is left to process it (processed=0), under the sender's id and the mail's label.
            Assert.StartsWith("switchID=\"alice@example.com\";", header);
            Assert.EndsWith("labelID=secret; processed=0", header);
            Assert.EndsWith(": Secret;", item.Categories);
            Assert.Equal(false, item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B"));
            Assert.NotNull(item.EntryID);
        });
    }

    [Fact]
    public void GatewaySend_OfAMailTooLargeForTheGateway_FailsWhenItsPackageIsTooLargeToAttach()
    {
        WithMachineValue("GatewayAddress", "gateway.example.com", () => WithMachineValue("MinimumSizeKB", 0, () => WithMachineValue("LargeFileMinKB", 0, () =>
        {
            var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, new string('q', 4096));
            var wrapper = _f.ComposeWithFile(file);
            var packagers = Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator;
            using (var scope = _f.Container.BeginLifetimeScope())
            try
            {
                Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = new AutofacServiceLocator(scope);
                // Under the policy's attachment mechanism, prepared here as the gateway does not take it.
                var failure = SendFixture.Send(scope, wrapper, false);
                Assert.Equal("LargeFilePlainSendErrorTitle", failure.Match(_ => null, c => c.ErrorDialogResult.Title));
            }
            finally
            {
                Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = packagers;
                File.Delete(file);
            }
        })));
    }

    [Fact]
    public void ClientHandledSend_PackagesTheAttachmentsUnderThePolicysOneMechanism_AndSavesTheMailWithDemTextAndHeader()
    {
        var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "q3");
        var wrapper = _f.ComposeWithFile(file);
        var item = (MailItem)wrapper.Item;
        Func<string> header = () => (string)item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/" + (string)_f.Container.Resolve<IEmailSendSettings>().XSwitchHeader);
        string savedHeader = null;
        ((Microsoft.Office.Interop.Outlook.ItemEvents_10_Event)item).AfterWrite += () => { try { savedHeader = header(); } catch (System.Runtime.InteropServices.COMException) { } };

        // The packagers resolve their services through BasePackager.Locator, which the first container built in this process took.
        var packagers = Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator;
        using (var scope = _f.Container.BeginLifetimeScope())
        try
        {
            Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = new AutofacServiceLocator(scope);
            // SendMail's run in the mail's own scope.
            SendFixture.Send(scope, wrapper);
        }
        finally
        {
            Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = packagers;
        }

        // The attachment has left the mail for the package, the body is the mechanism's DEM text, and the mail was saved marked as client-processed.
        var package = item.Attachments.Cast<Attachment>().Single();
        Assert.EndsWith(".switch", package.FileName);
        Assert.Matches("^<p>Open A-[0-9-]+\\.</p>$", item.HTMLBody);
        Assert.Equal("Quarterly", item.Subject);
        Assert.StartsWith("switchID=\"alice@example.com\";", savedHeader);
        Assert.EndsWith("labelID=secret; processed=1", savedHeader);
        Assert.EndsWith(": Secret;", item.Categories);
        var path = Path.GetTempFileName();
        package.SaveAsFile(path);
        try
        {
            using (var stream = File.OpenRead(path))
            {
                // The sender's own key, kept in the session's key store, opens it.
                var reader = new Obrabex.Sdx.PackageProcessor.ContainerReader(stream,
                    new Obrabex.Sdx.ClientServer.CSLib.cp.v1.MediaAccessInfo { Key = _f.Container.Resolve<Obrabex.Libraries.SessionTasks.IKeyConfig>().KeyCollection.Last().Key });
                var node = reader.RootNode.FindChild(Path.GetFileName(file));
                using (var text = new StreamReader(reader.OpenNodeStream(node.NodeId))) Assert.Equal("q3", text.ReadToEnd());
            }
        }
        finally
        {
            File.Delete(path);
            File.Delete(file);
        }
    }

    [Fact]
    public void LabelCategory_OfALabelThatIsNotPlain_AlsoMarksTheMailsIcon()
    {
        var wrapper = _f.Compose("bob@example.com");
        wrapper.RefreshDefaultSecurityClassificationId();
        var item = (MailItem)wrapper.Item;

        ItemCategories.SetSwitchLabelCategory(_f.Container.Resolve<IEsiSession>().Policies().GetClassificationPolicy(), Obrabex.Sdx.Office.Outlook.Send.Abstractions.SdxItemWrapperAbstraction.CreateForWrapper(wrapper));

        Assert.Equal("Obrabex Switch: Secret;", item.Categories);
        Assert.Equal(272, item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003"));
    }

    [Fact]
    public void AttachmentWithABlockedExtension_IsUnsafeForSending_WhateverTheCaseOfItsName()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unsafe-" + Guid.NewGuid().ToString("N"))).FullName;
        try
        {
            var item = new MailItem(_f.Outlook);
            foreach (var name in new[] { "Setup.EXE", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(dir, name), "x");
                item.Attachments.Add(Path.Combine(dir, name));
            }

            Assert.Equal(new[] { false, true },
                item.Attachments.Cast<Attachment>().Select(a => new SdxAttachmentWrapper(a, null).IsSafeForSending()));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void AttachmentAddAndRemove_PutTheFileInTheMailsPackage_AndTakeItOutAgain()
    {
        var wrapper = _f.Compose("bob@example.com");
        var root = wrapper.MailContext.MailCompositionContainer.Container.Root;
        var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "q3");
        try
        {
            var attachments = ((MailItem)wrapper.Item).Attachments;
            attachments.Add(file);
            SignedInSession.Wait(() => root.Entries.Any(n => n.Name == Path.GetFileName(file)));
            attachments.Remove(1);
            SignedInSession.Wait(() => !root.Entries.Any());
        }
        finally
        {
            File.Delete(file);
        }
    }
}
