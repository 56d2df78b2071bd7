using Obrabex.Sdx.ClientServer.CSLib.Tests;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using MediatR;
using Microsoft.Win32;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.Office.Outlook.Faults;
using Registry = Microsoft.Win32.Registry;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.libraries.OutlookDeveloperFramework.Extensions.DependencyInjection;
using Obrabex.Libraries.Configuration.Extensions.DependencyInjection;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Extensions.DependencyInjection;
using Obrabex.Libraries.DemProcessor.Extensions.DependencyInjection;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.ProtectionAbstraction.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.ServiceConnections.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
using Obrabex.Libraries.SwitchPackager.Attributes;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Extensions.DependencyInjection;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Extensions.DependencyInjection;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Enricher;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using OutlookStandIn;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Xunit;
using MediatR.Pipeline;
using Obrabex.Libraries.Core.Functional;
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.DlpOperations;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.ClientListeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Pipeline;

/// <summary>The libraries the send joins, built as the add-in builds them (without the scans Mono cannot load),
/// the add-in's own send classes registered as it registers them, and a session signed in against a SOAP listener on 127.0.0.1.</summary>
public sealed class SendFixture : IDisposable
{
    private const string Upn = "alice@example.com";
    private readonly string _home = Path.Combine(Path.GetTempPath(), "outlook-send-" + Guid.NewGuid().ToString("N"));
    private readonly SoapServer _server = new SoapServer((op, request) => Answer(op));
    public readonly IContainer Container;

    public SendFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        var b = new ContainerBuilder();
        b.AddCore().AddDiagnostics().AddConfiguration().AddMachineEnvironments().AddRegistrar().AddSessionManagement().AddServiceConnections()
            .AddProtectionAbstraction().AddSwitchPackager().AddDemProcessor().AddFileOperations().AddDynamicTextControl().AddAuthentication()
            .AddOutlookDeveloperFramework();
        b.Register(c => c.Resolve<ITraceFactory>().Create<AddinEventIds>("Sdx.Client.Outlook")).As<ITraceSource<AddinEventIds>>().SingleInstance();
        b.Register<ServiceFactory>(c => { var ctx = c.Resolve<IComponentContext>(); return t => ctx.Resolve(t); });
        b.RegisterType<Mediator>().As<IMediator>().SingleInstance();
        b.RegisterType<Messenger>().As<IMessenger>().SingleInstance();
        b.RegisterType<DialogLifetimeController>().As<IDialogLifetimeController>().SingleInstance();
        b.RegisterType<DisplayHandlerContainer>().As<IDisplayHandlerContainer>().SingleInstance();
        b.RegisterType<InformationControlDataBuilder>().As<IInformationControlDataBuilder>();
        b.RegisterType<FaultDescriptionArgumentsProvider>().As<IFaultDescriptionArgumentsProvider>();
        b.RegisterType<DialogMessageCoordinator>().As<IDialogMessageCoordinator>().SingleInstance();
        b.RegisterType<MarshalObject>().As<IMarshalObject>();
        b.RegisterType<StandaloneMediaInfoProvider>().As<IMediaInfoProvider>().SingleInstance();
        b.RegisterType<PolicyProvider>().As<IPolicyProvider>().SingleInstance();
        b.RegisterType<DemEngineLoader>().As<IDemEngineLoader>().SingleInstance();
        b.RegisterType<TimedEngineLoader>().As<IEngineLoader>().SingleInstance();
        b.RegisterType<SdxItemWrapperFactory>().As<ISdxItemWrapperFactory>().SingleInstance();
        b.RegisterType<MailLifetime>().As<IMailLifetime>().SingleInstance();
        b.RegisterType<EmptyMailComposeEvents>().As<IMailComposeEvents>().SingleInstance();
        b.RegisterType<ContextValidator>().As<IContextValidator>();
        b.RegisterType<ValidateStopDoubleEncryption>().Named<ISendValidator>("1");
        b.RegisterType<ValidateUserSignedInWithBackingFiles>().Named<ISendValidator>("2");
        b.RegisterType<ValidateInlineResponseWithBackingFiles>().Named<ISendValidator>("3");
        b.RegisterType<ConfirmSendValidatorWithMissingFiles>().Named<ISendValidator>("4");
        b.RegisterType<ConfirmSendValidatorWithUnsafeAttachments>().Named<ISendValidator>("5");
        b.RegisterType<ValidateSwitchDisabledForItem>().Named<ISendValidator>("6");
        b.RegisterType<ValidateLoggedOffCanSendAnonymously>().Named<ISendValidator>("7");
        b.RegisterType<ConfirmUserIsSignedIn>().Named<ISendValidator>("8");
        b.RegisterType<ValidateSwitchIdEnabledCheck>().Named<ISendValidator>("9");
        b.RegisterType<ConfirmSendWithSwitchIdMismatch>().Named<ISendValidator>("10");
        b.Register(c => Enumerable.Range(1, 10).Aggregate(new SendValidators(), (v, i) => { v.WithValidator(c.ResolveNamed<ISendValidator>(i.ToString())); return v; }))
            .As<ISendValidators>().SingleInstance();
        // The client-handled route: the DLP coordinators and their mediator handlers, the DEM prompts' emitters, the expansion cache, the packager's services.
        b.RegisterType<DlpBackgroundCoordinator>().Named<IDlpMessageCoordinator>("DlpBackgroundCoordinator").SingleInstance();
        b.Register(c => new PromptFreeCoordinator(c.ResolveNamed<IDlpMessageCoordinator>("DlpBackgroundCoordinator"))).Named<IDlpMessageCoordinator>("DlpGuiCoordinator").SingleInstance();
        b.RegisterTypes(typeof(ClientDlpStartReceiver), typeof(ClientCompletionReceiver)).AsClosedTypesOf(typeof(IRequestHandler<,>));
        foreach (var behavior in new[] { typeof(RequestPostProcessorBehavior<,>), typeof(RequestPreProcessorBehavior<,>), typeof(RequestExceptionActionProcessorBehavior<,>), typeof(RequestExceptionProcessorBehavior<,>) })
            b.RegisterGeneric(behavior).As(typeof(IPipelineBehavior<,>));
        b.RegisterType<DlpStartMessageErrorHandler>().As<IRequestExceptionHandler<DlpStartMessage, bool, Exception>>();
        b.RegisterTypes(typeof(HandlerContainer), typeof(SuppressionState), typeof(DataProviderMessageEmitter), typeof(DialogMessageEmitter), typeof(VersionManager),
            typeof(OpinionIdStore), typeof(RecipientExpanderAbstraction), typeof(ExpansionCacheInitialiser), typeof(StandalonePackagerServices)).AsImplementedInterfaces().SingleInstance();
        b.RegisterTypes(typeof(QuestionTypeResolver), typeof(QuestionBuilder), typeof(CommonDlpQuestionMessageFactory), typeof(SingleLineDlpQuestionMessageFactory), typeof(MultiLineDlpQuestionMessageFactory),
            typeof(DlpQuestionMessageFactory), typeof(ExpansionCacheReader), typeof(ExpansionCacheWriter), typeof(ExpansionCacheProvider), typeof(ExpansionCacheFactory), typeof(DummyMailProvider)).AsImplementedInterfaces();
        b.RegisterType<Obrabex.Sdx.Office.Outlook.Package.ProcessCompletion.PackageProcessCompletor>().As<IPackageProcessCompletor>();
        b.Register(c => c.Resolve<IExpansionCacheProvider>().GetExpansionCache()).AsSelf();
        b.Register(c => new PerformDlpPipelineOperation(c.ResolveNamed<IDlpMessageCoordinator>("DlpGuiCoordinator"), c.Resolve<IRequirePolicyInformation>(), c.Resolve<IDlpSettings>(),
            c.Resolve<IVersionChangedProvider>())).Named<IPipelineOperation>("PerformGuiDlpPipelineOperation").InstancePerLifetimeScope();
        Operation<AddMissingAttachmentsPipelineOperation>(b);
        Operation<CreateExpansionContextPipelineOperation>(b);
        Operation<PersistExpansionCachePipelineOperation>(b);
        Operation<AddMapiTagsPipelineOperation>(b, typeof(ValidateRbpServiceLocation));
        Operation<CreatePackageInfoPipelineOperation>(b);
        Operation<AddAdditionalRecipientsPipelineOperation>(b);
        Operation<UpdateBodyPipelineOperation>(b);
        Operation<RemoveAllNormalAttachmentsPipelineOperation>(b);
        Operation<CreatePackagePipelineOperation>(b);
        Operation<CreateDemTextPipelineOperation>(b);
        Operation<EmailBodyPipelineOperation>(b);
        Operation<ForceRecipientExpansionPipelineOperation>(b, typeof(ValidateRequireExpandedDistributionList));
        Operation<RemoveAllAttachmentsPipelineOperation>(b);
        Operation<ConfigureEncryptedSwitchMessagePipelineOperation>(b, typeof(ValidatePackageInfo));
        Operation<ApplyDemTextParametersPipelineOperation>(b);
        Operation<AttachSwitchFilePipelineOperation>(b);
        Operation<ClientProcessedPipelineOperation>(b);
        Operation<SaveEmailPipelineOperation>(b);
        Operation<ConfirmSendOperation>(b, typeof(ValidateConfirmSendPrompt));
        Operation<DisableTnefPipelineOperation>(b);
        Operation<LogMessageSizesPipelineOperation>(b);
        Operation<ReplaceBackingFilePipelineOperation>(b, typeof(ValidateAttachmentSize));
        Operation<BodyFormatterPipelineOperation>(b);
        Operation<CreateSwitchHeaderForGatewayPipelineOperation>(b, typeof(ValidateUserAccount));
        Operation<GatewayProcessedPipelineOperation>(b);
        Operation<CreateSwitchHeaderPipelineOperation>(b, typeof(ValidateUserAccount));
        Operation<ClearSwitchMessagePipelineOperation>(b);
        Operation<MailCategoriesPipelineOperation>(b, typeof(ValidateDisabledCategoriesForLabels), typeof(ValidateDisabledCategories), typeof(ValidatePolicyLabelMatchClassificationId));
        Operation<AddAttachmentPipelineOperation>(b, typeof(ValidateAttachment));
        Operation<RemoveAttachmentPipelineOperation>(b);
        Operation<ScoreCalculationPipelineOperation>(b, typeof(ValidatePolicyHasContentHashes));
        b.Register(c => c.Resolve<IEnumerable<IPipelineOperation>>().Aggregate((ISupportedOperation)new SupportedOperation(), (s, o) => s.WithOperation(o)))
            .As<ISupportedOperation>().InstancePerLifetimeScope();
        foreach (var enricher in new[] { typeof(ProvideMailItemEnricher), typeof(ProvideFlatAddressesEnricher), typeof(ProvideMimeHeaders), typeof(MailSizeVerifierEnricher), typeof(MessageSizeCalculatorEnricher) })
            b.RegisterType(enricher).Named<IPipelineEnricher>(enricher.Name);
        PipelineRegistration.Create(b).Register<AttachmentPipeline>("AddAttachment").As<IAttachmentPipeline>().WithFactory<AddAttachmentPipelineQueueFactory>();
        PipelineRegistration.Create(b).Register<AttachmentPipeline>("RemoveAttachment").As<IAttachmentPipeline>().WithFactory<RemoveAttachmentQueueFactory>();
        PipelineRegistration.Create(b).Register<DlpPipeline>("DlpBackground").As<IDlpPipeline>().WithFactory<DlpPipelineQueueFactory>();
        PipelineRegistration.Create(b).Register<DlpPipeline>("DlpGui").As<IDlpPipeline>().WithFactory<DlpPipelineQueueFactory>();
        // The send pipeline as the add-in registers it, save the progress dialog (WPF) it runs behind.
        PipelineRegistration.Create(b).Register<SendPipeline>("Send").As<ISendPipeline>("PerformGuiDlpPipelineOperation").WithFactory<SendPipelineQueueFactory>();
        Container = b.Build();
        var locator = new AutofacServiceLocator(Container);
        SdxMailItemWrapper.ServiceLocator = locator;
        CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => locator);
        var session = Container.Resolve<IEsiSession>();
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Url;
        Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
            Secret.FromString(SignedInSession.Token(Upn, "Refresh", 60)).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
        // The session is one per process: another class may have ended its connectivity thread, so the sign-in is also run here.
        session.Perform().Authentication(Upn).Perform().AuthenticationAndWait();
        SignedInSession.Wait(() => session.SessionStatus().IsSignedIn && session.SessionStatus().IsConnected && Container.Resolve<ITaskManager>().IsRunning());
    }

    private string Url => _server.Url;

    private static void Operation<T>(ContainerBuilder b, params Type[] validators) where T : PipelineOperation
    {
        foreach (var validator in validators) b.RegisterType(validator).Named<IPipelineValidator>(validator.Name);
        b.RegisterType<T>().Named<IPipelineOperation>(typeof(T).Name).As<IPipelineOperation>().InstancePerLifetimeScope()
            .OnActivated(e => { foreach (var v in validators) e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(v.Name)); });
    }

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

    /// <summary>The DEM policy the server sends when a test sets one (then Policies().Synchronise()); Dem() otherwise.</summary>
    public static DEMPolicy DemPolicy;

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

    public void Dispose()
    {
        Container.Dispose();
        _server.Dispose();
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }
}

[Collection("add-in")]
public sealed class SendTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;
    private readonly Application _outlook;

    public SendTests(AddInFixture addIn, SendFixture fixture)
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
        var c = _f.Container; return (SdxMailItemWrapper)new SdxMailItemWrapper(c.Resolve<IMediaInfoProvider>(), c.Resolve<IEsiSession>(), c.Resolve<IPolicyProvider>()).WithItem(item).WithLifetimeContext(c.Resolve<IMailLifetime>().CreateOutlookContext());
    }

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
            var wrapper = Compose("bob@example.com");
            wrapper.RefreshDefaultSecurityClassificationId();
            var item = (MailItem)wrapper.Item;

            var validation = wrapper.MailContext.ValidateForSend();
            Assert.True(validation.IsSuccess && validation.Value.ShouldPipelineSend);
            // SendMail's run, behind the progress dialog: the executor gets the context and enrichers, then runs the queue.
            var executor = _f.Container.ResolveNamed<IPipelineOperationExecutor>("SendPipelineExecutor");
            executor.WithConfiguredContext(wrapper.MailContext);
            Assert.True(executor.EnrichContext(typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false)
                .Select(a => _f.Container.ResolveNamed<IPipelineEnricher>(((PipelineEnricherAttribute)a).Name)).ToList() as IList<IPipelineEnricher>));
            var result = executor.RunPipelineOperation();

            Assert.True(result.HasValue);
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
    public void ClientHandledSend_PackagesTheAttachmentsUnderThePolicysOneMechanism_AndSavesTheMailWithDemTextAndHeader()
    {
        var wrapper = Compose("bob@example.com");
        wrapper.RefreshDefaultSecurityClassificationId();
        var item = (MailItem)wrapper.Item;
        item.SendUsingAccount = new Account("alice@example.com");
        var file = Path.Combine(Path.GetTempPath(), "figures-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "q3");
        item.Attachments.Add(file);
        SignedInSession.Wait(() => wrapper.MailContext.MailCompositionContainer.Container.Root.Entries.Any());
        // Outlook's ItemSend handler (OnItemSend) marks the send first: attachment changes then leave the package alone.
        typeof(SdxMailItemWrapper).GetProperty(nameof(wrapper.IsSendPressed)).SetValue(wrapper, true);
        Func<string> header = () => (string)item.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/" + (string)_f.Container.Resolve<IEmailSendSettings>().XSwitchHeader);
        string savedHeader = null;
        ((Microsoft.Office.Interop.Outlook.ItemEvents_10_Event)item).AfterWrite += () => { try { savedHeader = header(); } catch (System.Runtime.InteropServices.COMException) { } };

        // The packagers resolve their services through BasePackager.Locator, which the first container built in this process took.
        var packagers = Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator;
        using (var scope = _f.Container.BeginLifetimeScope())
        try
        {
            Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = new AutofacServiceLocator(scope);
            // SendMail's run in the mail's own scope; on a thread with a SynchronizationContext, as OnItemSend installs one.
            var executor = scope.ResolveNamed<IPipelineOperationExecutor>("SendPipelineExecutor");
            executor.WithConfiguredContext(wrapper.MailContext);
            Assert.True(executor.EnrichContext(typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false)
                .Select(a => scope.ResolveNamed<IPipelineEnricher>(((PipelineEnricherAttribute)a).Name)).ToList() as IList<IPipelineEnricher>));
            var run = System.Threading.Tasks.Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new SynchronizationContext()); return executor.RunPipelineOperation(); });
            Assert.True(run.Wait(TimeSpan.FromSeconds(60)) && run.Result.HasValue);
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
    public void AttachmentAddAndRemove_PutTheFileInTheMailsPackage_AndTakeItOutAgain()
    {
        var wrapper = Compose("bob@example.com");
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
