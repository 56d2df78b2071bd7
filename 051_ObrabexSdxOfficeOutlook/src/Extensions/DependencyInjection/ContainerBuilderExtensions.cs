/*
 * Registers the Outlook add-in's email-protection components with an Autofac ContainerBuilder, so
 * nothing here runs until the container is built and a service is resolved. Registrations use
 * three lifetimes: singletons shared across the whole container, per-lifetime-scope components
 * shared within one scope, and per-dependency components created on every resolve. The send path
 * is wired as a chain. The named SendPipeline takes the send executor, the executor takes the send
 * orchestrator, and the orchestrator takes the supported operations plus the GUI DLP operation,
 * all within one lifetime scope. Named registrations, keyed by nameof strings or Category names,
 * tie validators, operations, enrichers and analytics stores to the consumers that look them up by
 * the same key.
 */
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using Obrabex.ControlLibraries.PackageProperties.ViewModels;
using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.libraries.OutlookDeveloperFramework.Contracts;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.ProtectCore.TransferObjects;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.SwitchPackager.Attributes;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
using Obrabex.Sdx.Office.Outlook.Analytic;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Analytic.Stores;
using IAnalyticsStore = Obrabex.Sdx.Office.Outlook.Analytic.Stores.IAnalyticsStore;
using TaskStorage = Obrabex.Sdx.Office.Outlook.SecureMail.Tasks.TaskStorage;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Dialogs.OutlookToggle;
using Obrabex.Sdx.Office.Outlook.Faults;
using Obrabex.Sdx.Office.Outlook.Faults.Adapters;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.OperationalModes;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.Sdx.Office.Outlook.Package.ProcessCompletion;
using Obrabex.Sdx.Office.Outlook.Pipeline;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Enricher;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.DlpOperations;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators;
using Obrabex.Sdx.Office.Outlook.Pipeline.Queues.Factories;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion.Internals;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels;
using Obrabex.Sdx.Office.Outlook.Send;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Serializers;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Pipeline;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.PackageProcessor;
using GalaSoft.MvvmLight.Messaging;
using MediatR;
using MediatR.Pipeline;
using System;
using System.Collections.Generic;



namespace Obrabex.Sdx.Office.Outlook.Extensions.DependencyInjection
{
	/// <summary>
	/// Static holder for one extension method, so it keeps no state between calls.
	/// </summary>
	public static class ContainerBuilderExtensions
	{
		/// <summary>
		/// Adds every registration to the given builder and returns that same builder. The only
		/// thing it reads at call time is Globals.SwitchAddin; everything else is resolved lazily.
		/// The registrations take part only if this is called before the container is built.
		/// </summary>
		public static ContainerBuilder AddEmailProtection(this ContainerBuilder builder)
		{
			// Globals.SwitchAddin is read once, here. When it is null no ISwitchAddin is
			// registered, and any component needing one as a constructor argument then fails to
			// resolve rather than receiving null.
			if (Globals.SwitchAddin != null)
			{
				// RegisterInstance hands out the existing add-in object itself instead of
				// constructing one. By Autofac's default, an IDisposable instance registered this
				// way is disposed along with the container.
				builder.RegisterInstance(Globals.SwitchAddin).As<ISwitchAddin>().SingleInstance();
            }

			// The trace source is created through ITraceFactory on first resolve and then cached
			// as a singleton. Every consumer of ITraceSource<AddinEventIds> therefore writes
			// through one source named "Sdx.Client.Outlook".
			builder.Register(b => b.Resolve<ITraceFactory>().Create<AddinEventIds>("Sdx.Client.Outlook"))
				   .As<ITraceSource<AddinEventIds>>().SingleInstance();

			// Five stores share the IAnalyticsStore service and are told apart only by key.
			// Enum.ToString gives the member name, so Category.DLP is stored under "DLP".
			// Consumers must build the key the same way, as the journey registrations below do.
			builder.RegisterType<DlpAnalyticsStore>()
				.Named<IAnalyticsStore>(Category.DLP.ToString()).SingleInstance();
			builder.RegisterType<OutlookAnalyticsStore>()
			   .Named<IAnalyticsStore>(Category.Outlook.ToString()).SingleInstance();
			builder.RegisterType<PreventAnalyticsStore>()
			   .Named<IAnalyticsStore>(Category.Prevent.ToString()).SingleInstance();
			builder.RegisterType<LftAnalyticsStore>()
			   .Named<IAnalyticsStore>(Category.LFT.ToString()).SingleInstance();
			// Each store is a singleton. EmailJourney and OutlookJourney receive these same
			// instances rather than copies of their own.
			builder.RegisterType<EmailAnalyticsStore>()
			   .Named<IAnalyticsStore>(Category.Email.ToString()).SingleInstance();

			// With no lifetime call Autofac uses instance-per-dependency, so every consumer gets
			// its own DialogAnalytics.
			builder.RegisterType<DialogAnalytics>()
				.As<IDialogAnalytics>();

			// Also per dependency: each resolve of IMarshalObject builds a new MarshalObject.
			builder.RegisterType<MarshalObject>().As<IMarshalObject>();

			// One handler container for the whole container, so every component that takes
			// IHandlerContainer sees the same contents.
			builder.RegisterType<HandlerContainer>().As<IHandlerContainer>()
				.SingleInstance();

			// Likewise a single display handler container shared by all its consumers.
			builder.RegisterType<DisplayHandlerContainer>().As<IDisplayHandlerContainer>()
				.SingleInstance();

			// Dialog coordination goes through one shared coordinator instance.
			builder.RegisterType<DialogMessageCoordinator>().As<IDialogMessageCoordinator>().SingleInstance();
			
			// Two IDlpMessageCoordinator singletons coexist under the keys
			// "DlpBackgroundCoordinator" and "DlpGuiCoordinator". Because both registrations are
			// named only, resolving IDlpMessageCoordinator without a key fails. The two
			// PerformDlpPipelineOperation registrations below each ask for one of them by key.
			builder.RegisterType<DlpBackgroundCoordinator>().Named<IDlpMessageCoordinator>("DlpBackgroundCoordinator").SingleInstance();

            // The GUI coordinator is the one that reaches the send orchestrator, through the
            // "PerformGuiDlpPipelineOperation" registration.
            builder.RegisterType<DlpMessageCoordinator>().Named<IDlpMessageCoordinator>("DlpGuiCoordinator").SingleInstance();

			// Scans the assembly containing Bootstrapper and registers every type that implements
			// a closed INotificationHandler<T> under that closed interface. MediatR then publishes
			// each notification to all matching handlers found there. These handlers get the
			// default per-dependency lifetime.
			builder.RegisterAssemblyTypes(typeof(Obrabex.Sdx.Office.Outlook.Bootstrapper).Assembly).AsClosedTypesOf(typeof(INotificationHandler<>));

			// Same scan for IRequestHandler<TRequest,TResponse>. MediatR resolves one handler per
			// request, so if a request type has several implementations in the assembly, Autofac
			// supplies the last one registered.
			builder.RegisterAssemblyTypes(typeof(Obrabex.Sdx.Office.Outlook.Bootstrapper).Assembly).AsClosedTypesOf(typeof(IRequestHandler<,>));

			// One SuppressionState for the whole container, so whatever it records is seen by
			// every component that takes ISuppressionState.
			builder.RegisterType<SuppressionState>().As<ISuppressionState>().SingleInstance();


			// The information-control data builder is shared as a singleton.
			builder.RegisterType<InformationControlDataBuilder>()
				   .As<IInformationControlDataBuilder>()
				   .SingleInstance();

			// Both message emitters are singletons, so every component sending through them uses
			// the same emitter object.
			builder.RegisterType<DataProviderMessageEmitter>().As<IDataProviderMessageEmitter>().SingleInstance();
			
			builder.RegisterType<DialogMessageEmitter>().As<IDialogMessageEmitter>().SingleInstance();

			// OutlookJourney is built by hand so it receives the Outlook-keyed store. Because it
			// is a singleton, the lambda runs at most once per container.
			builder.Register(c => new OutlookJourney(c.ResolveNamed<IAnalyticsStore>(Category.Outlook.ToString())))
				.As<IOutlookJourney>().SingleInstance();
			// Constructor arguments are positional: the Email, LFT, Prevent and DLP stores in that
			// order, then a journey context. No lifetime is set, so every resolve creates a new
			// EmailJourney with a fresh JourneyContext, while the four stores remain the shared
			// singletons.
			builder.Register(c => new EmailJourney(c.ResolveNamed<IAnalyticsStore>(Category.Email.ToString()),
				c.ResolveNamed<IAnalyticsStore>(Category.LFT.ToString()),
			c.ResolveNamed<IAnalyticsStore>(Category.Prevent.ToString()),
			c.ResolveNamed<IAnalyticsStore>(Category.DLP.ToString()),
			c.Resolve<IJourneyContext>())).As<IEmailJourney>();

			// Per dependency, so no two EmailJourney instances share a context.
			builder.RegisterType<JourneyContext>().As<IJourneyContext>();
			// The view-model factory is a single shared instance.
			builder.RegisterType<ViewModelFactory>().As<IViewModelFactory>().SingleInstance();
			// IMailProvider resolves to DummyMailProvider, with a new instance on each resolve.
			builder.RegisterType<DummyMailProvider>().As<IMailProvider>();

			// RiskBasedProtectionViewModel is per dependency, while IRiskBasedProtectionModel two
			// lines below is a singleton. Any view model that takes the model therefore shares
			// that one instance.
			builder.RegisterType<RiskBasedProtectionViewModel>().As<IRiskBasedProtectionViewModel>();
			builder.RegisterType<OpinionIdStore>().As<IOpinionIdStore>().SingleInstance();
			builder.RegisterType<DecryptionTextServices>().As<IDecryptionTextServices>().SingleInstance();
			builder.RegisterType<SdxItemWrapperFactory>().As<ISdxItemWrapperFactory>().SingleInstance();
			builder.RegisterType<RiskBasedProtectionModel>().As<IRiskBasedProtectionModel>().SingleInstance();
			// One ISignOutLock instance serves every component that asks for it.
			builder.RegisterType<SignOutLock>().As<ISignOutLock>().SingleInstance();
			// Registering GalaSoft's Messenger as a singleton gives one IMessenger bus for
			// everything resolved from this container. It is a separate object from the static
			// Messenger.Default.
			builder.RegisterType<Messenger>().As<IMessenger>().SingleInstance();
			// Per dependency: each consumer of IPackagerServices gets its own
			// StandalonePackagerServices.
			builder.RegisterType<StandalonePackagerServices>().As<IPackagerServices>();
			// The upload task's connections (038), one factory tracing through its own source.
			builder.Register(c => new Obrabex.Libraries.Transfers.ConnectionFactory(c.Resolve<ITraceFactory>().Create<Obrabex.Libraries.Transfers.Logging.TraceEventIds>("Sdx.Transfers")))
				.As<Obrabex.Libraries.Transfers.IConnectionFactory>().SingleInstance();
			builder.RegisterType<StandaloneMediaInfoProvider>().As<IMediaInfoProvider>().SingleInstance();
			builder.RegisterType<PolicyProvider>().As<IPolicyProvider>().SingleInstance();
			// One VersionManager instance is exposed as both IVersionChangeWatcher and
			// IVersionChangedProvider, so both interfaces reach the same object. The DLP
			// operations below take the IVersionChangedProvider side.
			builder.RegisterType<VersionManager>()
				.As<IVersionChangeWatcher>()
				.As<IVersionChangedProvider>()
				.SingleInstance();

			builder.RegisterType<FolderFinderFactory>().As<IFolderFinderFactory>().SingleInstance();
			builder.RegisterType<ObrabexFileLoader>().As<IFileLoader>().SingleInstance();
			builder.RegisterType<ObrabexFileReader>().As<IObrabexFileReader>().SingleInstance();
			builder.RegisterType<RbpService>().As<IRbpService>().SingleInstance();
			builder.RegisterType<RbpServerProviderV2>().As<IRbpServer>().SingleInstance();
			// TagComparator is per dependency.
			builder.RegisterType<TagComparator>().As<ITagComparator>();
			// These view models and preview items are registered as concrete types only. Each is
			// resolved by its class, not through an interface, and each resolve gives a new
			// object.
			builder.RegisterType(typeof(SdxViewMessageViewModel));
			builder.RegisterType(typeof(SdxPreviewAttachment));
			builder.RegisterType(typeof(SdxPreviewRecipient));
			builder.RegisterType(typeof(SdxEncryptedViewModel));
			builder.RegisterType(typeof(SdxErrorViewModel));
			builder.RegisterType(typeof(SdxLoadingViewModel));
			builder.RegisterType(typeof(SdxOfflineAccessViewModel));
			builder.RegisterType(typeof(SdxPackageRestrictionsViewModel));
			builder.RegisterType(typeof(SdxPolicyNotesViewModel));
			builder.RegisterType(typeof(SdxPolicyNote));
			builder.RegisterType(typeof(SdxRequestAccessViewModel));
			builder.RegisterType(typeof(SdxSignInViewModel));
			builder.RegisterType(typeof(SdxViewMessageViewModel));
			builder.RegisterType(typeof(TnpConfirmationViewItem));
			builder.RegisterType(typeof(TnpConfirmationViewModel));
			builder.RegisterType(typeof(AttachmentsViewModel));
			builder.RegisterType(typeof(PackagePropertiesViewModel));
			// Like the preview items above, SdxPreviewViewModel is resolved by class with a new
			// instance each time.
			builder.RegisterType(typeof(SdxPreviewViewModel));
			//Services
			builder.RegisterType<FileReaderCache>().SingleInstance();
			// The permanent-decryption service is a shared singleton.
			builder.RegisterType<PermanentDecryptionService>().As<IPermanentDecryptionService>().SingleInstance();
			builder.RegisterType<FolderFinderFactory>().As<IFolderFinderFactory>();
			builder.RegisterType<ObrabexFileLoader>().As<IFileLoader>().SingleInstance();
			builder.RegisterType<ObrabexFileReader>().As<IObrabexFileReader>().SingleInstance();
			builder.RegisterType<DataContracts.ActiveWindowNotify>().As<IActiveWindowNotify>().SingleInstance();
			// The task serializer factory is shared as a singleton under
			// IObrabexSerializerFactory.
			builder.RegisterType<TaskSerializerFactory>().As<IObrabexSerializerFactory>().SingleInstance();
			// After construction, Autofac sets TargetFolder to "tasks" and AlternativeFolder to
			// "outlooktasks" through property injection. As a singleton keyed "Tasks", this is the
			// one cache storage that the TaskStorage registration looks up by that key.
			builder.RegisterType<TaskCacheStorage>().Named<ICacheStorage>("Tasks").SingleInstance()
				.WithProperty("TargetFolder", "tasks").WithProperty("AlternativeFolder", "outlooktasks");

			// Each resolve of IExtendTask builds a new TaskStorage, but all of them wrap the same
			// "Tasks" cache storage singleton, so they work against the same folders.
			builder.Register(b => new TaskStorage(b.ResolveNamed<ICacheStorage>("Tasks"))).As<IExtendTask>();
			// MediatR resolves every IPipelineBehavior<,> registration for a request and wraps the
			// handler in them. These four behaviors are what make the pre-processor,
			// post-processor, exception-action and exception-handler registrations below run at
			// all.
			builder.RegisterGeneric(typeof(RequestPostProcessorBehavior<,>))
				.As(typeof(IPipelineBehavior<,>));

			builder.RegisterGeneric(typeof(RequestPreProcessorBehavior<,>))
				.As(typeof(IPipelineBehavior<,>));

			// The exception behaviors are what call the IRequestExceptionHandler registration for
			// DlpStartMessage below when its handler throws.
			builder.RegisterGeneric(typeof(RequestExceptionActionProcessorBehavior<,>))
				.As(typeof(IPipelineBehavior<,>));

			builder.RegisterGeneric(typeof(RequestExceptionProcessorBehavior<,>))
				.As(typeof(IPipelineBehavior<,>));

			// Open generic registrations close over whatever request type is sent, so
			// GenericRequestPreProcessor runs before the handler of every request.
			builder.RegisterGeneric(typeof(GenericRequestPreProcessor<>)).As(
				typeof(IRequestPreProcessor<>));

			// Likewise, GenericRequestPostProcessor runs after every handler that returns, for all
			// request and response types.
			builder.RegisterGeneric(typeof(GenericRequestPostProcessor<,>))
				.As(typeof(IRequestPostProcessor<,>));


			// Applies only to RbpConnectionWarningMessage. For that message the pre-processor
			// behavior resolves all matching pre-processors, so both this one and the generic one
			// run.
			builder.RegisterType<PreventFailedRequestPreProcessor>()
				.As<IRequestPreProcessor<RbpConnectionWarningMessage>>().SingleInstance();


			// Used only for DlpStartMessage requests with a bool response.
			// RequestExceptionProcessorBehavior calls it when that handler throws, and it can mark
			// the exception handled and supply the bool result instead of letting the exception
			// propagate.
			builder.RegisterType<DlpStartMessageErrorHandler>().As<IRequestExceptionHandler<DlpStartMessage, bool, Exception>>();


			// The LFT download coordinator, emitter provider and download container are all
			// singletons shared across the container.
			builder.RegisterType<LftDownloadCoordinator>().As<ILftDownloadCoordinator>().SingleInstance();

			builder.RegisterType<LftEmitterProvider>().As<ILftEmitterProvider>().SingleInstance();

			builder.RegisterType<LftDownloadContainer>().As<ILftDownloadContainer>().SingleInstance();
			// ControlActivityHandler is per dependency.
			builder.RegisterType<ControlActivityHandler>().As<IControlActivityHandler>();

			// The two engine loaders are separate singletons under distinct interfaces,
			// IDemEngineLoader and IEngineLoader.
			builder.RegisterType<DemEngineLoader>().As<IDemEngineLoader>().SingleInstance();
			builder.RegisterType<TimedEngineLoader>().As<IEngineLoader>().SingleInstance();

			// A new PackageProcessCompletor is created for each resolve.
			builder.RegisterType<PackageProcessCompletor>().As<IPackageProcessCompletor>();

			// One recipient-expander abstraction is shared as a singleton.
			builder.RegisterType<RecipientExpanderAbstraction>().As<IRecipientExpanderAbstraction>().SingleInstance();

			// Each send validator is keyed by nameof its own class, so the key always equals the
			// class name. Renaming the class changes both this key and the lookup in the
			// SendValidators lambda together. All of these are per dependency.
			builder.RegisterType<ConfirmSendValidatorWithMissingFiles>()
				.Named<ISendValidator>(nameof(ConfirmSendValidatorWithMissingFiles));

			builder.RegisterType<ConfirmSendValidatorWithUnsafeAttachments>()
				.Named<ISendValidator>(nameof(ConfirmSendValidatorWithUnsafeAttachments));

			builder.RegisterType<ConfirmUserIsSignedIn>()
			  .Named<ISendValidator>(nameof(ConfirmUserIsSignedIn));
			builder.RegisterType<ConfirmSendWithSwitchIdMismatch>()
				.Named<ISendValidator>(nameof(ConfirmSendWithSwitchIdMismatch));
			builder.RegisterType<ValidateUserSignedInWithBackingFiles>()
				.Named<ISendValidator>(nameof(ValidateUserSignedInWithBackingFiles));
			builder.RegisterType<ValidateInlineResponseWithBackingFiles>()
				.Named<ISendValidator>(nameof(ValidateInlineResponseWithBackingFiles));
			builder.RegisterType<ValidateSwitchDisabledForItem>()
				.Named<ISendValidator>(nameof(ValidateSwitchDisabledForItem));
			builder.RegisterType<ValidateLoggedOffCanSendAnonymously>()
			   .Named<ISendValidator>(nameof(ValidateLoggedOffCanSendAnonymously));
			builder.RegisterType<ValidateSwitchIdEnabledCheck>()
				.Named<ISendValidator>(nameof(ValidateSwitchIdEnabledCheck));
			builder.RegisterType<ValidateStopDoubleEncryption>()
				.Named<ISendValidator>(nameof(ValidateStopDoubleEncryption));

			// ContextValidator is per dependency.
			builder.RegisterType<ContextValidator>().As<IContextValidator>();

			// The SendValidators collection is built once, as a singleton, from the ten named
			// validators passed in a fixed order, starting with ValidateStopDoubleEncryption and
			// ending with ConfirmSendWithSwitchIdMismatch. The validators themselves are per
			// dependency, but the singleton keeps them, so they live as long as the container.
			builder.Register((c, p) =>
			{
				var validators = new SendValidators();
				validators
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateStopDoubleEncryption)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateUserSignedInWithBackingFiles)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateInlineResponseWithBackingFiles)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ConfirmSendValidatorWithMissingFiles)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ConfirmSendValidatorWithUnsafeAttachments)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateSwitchDisabledForItem)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateLoggedOffCanSendAnonymously)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ConfirmUserIsSignedIn)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ValidateSwitchIdEnabledCheck)))
					.WithValidator(c.ResolveNamed<ISendValidator>(nameof(ConfirmSendWithSwitchIdMismatch)));

				return validators;

			}).As<ISendValidators>().SingleInstance();

			// Pipeline validators are keyed by class name and are per dependency. Each operation
			// that adds one in its OnActivated hook receives its own instance.
			builder.RegisterType<ValidateLftBackingFile>()
				.Named<IPipelineValidator>(nameof(ValidateLftBackingFile));
			builder.RegisterType<ValidateAttachment>().Named<IPipelineValidator>(nameof(ValidateAttachment));
			builder.RegisterType<ValidateRequireExpandedDistributionList>()
				.Named<IPipelineValidator>(nameof(ValidateRequireExpandedDistributionList));
			builder.RegisterType<ValidateDisabledCategoriesForLabels>()
				.Named<IPipelineValidator>(nameof(ValidateDisabledCategoriesForLabels));
			builder.RegisterType<ValidatePolicyLabelMatchClassificationId>()
				.Named<IPipelineValidator>(nameof(ValidatePolicyLabelMatchClassificationId));
			builder.RegisterType<ValidateDisabledCategories>()
				.Named<IPipelineValidator>(nameof(ValidateDisabledCategories));
			builder.RegisterType<ValidateAttachmentSize>()
				.Named<IPipelineValidator>(nameof(ValidateAttachmentSize));
			builder.RegisterType<ValidateUserAccount>().Named<IPipelineValidator>(nameof(ValidateUserAccount));
			builder.RegisterType<ValidatePackageInfo>().Named<IPipelineValidator>(nameof(ValidatePackageInfo));
			builder.RegisterType<ValidateRbpServiceLocation>()
				.Named<IPipelineValidator>(nameof(ValidateRbpServiceLocation));
			builder.RegisterType<ValidateConfirmSendPrompt>()
				.Named<IPipelineValidator>(nameof(ValidateConfirmSendPrompt));
			builder.RegisterType<ValidatePolicyHasContentHashes>()
				.Named<IPipelineValidator>(nameof(ValidatePolicyHasContentHashes));

			// OnActivated runs each time a new instance is constructed. With
			// InstancePerLifetimeScope that happens once per scope, so the three category
			// validators are appended once, in this order, to the operation's Validators
			// collection.
			builder.RegisterType<MailCategoriesPipelineOperation>()
			   .Named<IPipelineOperation>(nameof(MailCategoriesPipelineOperation))
			   .InstancePerLifetimeScope()
			   .OnActivated(e =>
			   {
				   e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateDisabledCategoriesForLabels)));
				   e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateDisabledCategories)));
				   e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidatePolicyLabelMatchClassificationId)));
			   });

			// Only ValidateLftBackingFile is attached here. ReplaceBackingFilePipelineOperation
			// below gets ValidateAttachmentSize instead.
			builder.RegisterType<ReplaceLocalBackingFilePipelineOperation>()
			   .Named<IPipelineOperation>(nameof(ReplaceLocalBackingFilePipelineOperation))
			   .InstancePerLifetimeScope()
			   .OnActivated(e =>
			   {
				   e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateLftBackingFile)));
			   });
			// The non-local backing-file replacement is checked by ValidateAttachmentSize.
			builder.RegisterType<ReplaceBackingFilePipelineOperation>()
				.Named<IPipelineOperation>(nameof(ReplaceBackingFilePipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateAttachmentSize)));
				});


			// Both switch-header operations receive their own ValidateUserAccount instance,
			// because that validator is per dependency.
			builder.RegisterType<CreateSwitchHeaderPipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreateSwitchHeaderPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateUserAccount)));
				});

			builder.RegisterType<CreateSwitchHeaderForGatewayPipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreateSwitchHeaderForGatewayPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateUserAccount)));
				});

			// The encrypted-message configuration is checked by ValidatePackageInfo.
			builder.RegisterType<ConfigureEncryptedSwitchMessagePipelineOperation>()
				.Named<IPipelineOperation>(nameof(ConfigureEncryptedSwitchMessagePipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidatePackageInfo)));
				});

			// AddMapiTagsPipelineOperation is checked by ValidateRbpServiceLocation.
			builder.RegisterType<AddMapiTagsPipelineOperation>()
				.Named<IPipelineOperation>(nameof(AddMapiTagsPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateRbpServiceLocation)));
				});
			// Forced recipient expansion is checked by ValidateRequireExpandedDistributionList.
			builder.RegisterType<ForceRecipientExpansionPipelineOperation>()
				.Named<IPipelineOperation>(nameof(ForceRecipientExpansionPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateRequireExpandedDistributionList)));
				});

			// AddAttachmentPipelineOperation is checked by ValidateAttachment.
			builder.RegisterType<AddAttachmentPipelineOperation>()
				.Named<IPipelineOperation>(nameof(AddAttachmentPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateAttachment)));

				});

			// ConfirmSendOperation is checked by ValidateConfirmSendPrompt.
			builder.RegisterType<ConfirmSendOperation>()
				.Named<IPipelineOperation>(nameof(ConfirmSendOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
				e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidateConfirmSendPrompt)));
				});
				
			
			
			

			
			// The container attaches no validators to the operations from here down to
			// ScoreCalculationPipelineOperation. Each is per lifetime scope, so the
			// SupportedOperation list and any other resolve in the same scope share one instance
			// of each.
			builder.RegisterType<ApplyDemTextParametersSubjectPipelineOperation>()
			   .Named<IPipelineOperation>(nameof(ApplyDemTextParametersSubjectPipelineOperation))
			   .InstancePerLifetimeScope();
			builder.RegisterType<ClientProcessedPipelineOperation>()
				.Named<IPipelineOperation>(nameof(ClientProcessedPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<GatewayProcessedPipelineOperation>()
				.Named<IPipelineOperation>(nameof(GatewayProcessedPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<ClearSwitchMessagePipelineOperation>()
				.Named<IPipelineOperation>(nameof(ClearSwitchMessagePipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<DisableTnefPipelineOperation>()
				.Named<IPipelineOperation>(nameof(DisableTnefPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<EmailBodyPipelineOperation>()
				.Named<IPipelineOperation>(nameof(EmailBodyPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<CreateDemTextPipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreateDemTextPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<ApplyDemTextParametersPipelineOperation>()
				.Named<IPipelineOperation>(nameof(ApplyDemTextParametersPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<AttachSwitchFilePipelineOperation>()
				.Named<IPipelineOperation>(nameof(AttachSwitchFilePipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<RemoveAllAttachmentsPipelineOperation>()
				.Named<IPipelineOperation>(nameof(RemoveAllAttachmentsPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<CreatePackageInfoPipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreatePackageInfoPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<LogMessageSizesPipelineOperation>()
				.Named<IPipelineOperation>(nameof(LogMessageSizesPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<EmailClassificationPipelineOperation>()
				.Named<IPipelineOperation>(nameof(EmailClassificationPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<BodyFormatterPipelineOperation>()
				.Named<IPipelineOperation>(nameof(BodyFormatterPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<SaveEmailPipelineOperation>()
				.Named<IPipelineOperation>(nameof(SaveEmailPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<AddAdditionalRecipientsPipelineOperation>()
				.Named<IPipelineOperation>(nameof(AddAdditionalRecipientsPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<UpdateBodyPipelineOperation>()
				.Named<IPipelineOperation>(nameof(UpdateBodyPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<RemoveAllNormalAttachmentsPipelineOperation>()
				.Named<IPipelineOperation>(nameof(RemoveAllNormalAttachmentsPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<CreatePackagePipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreatePackagePipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<RemoveAttachmentPipelineOperation>()
			   .Named<IPipelineOperation>(nameof(RemoveAttachmentPipelineOperation))
			   .InstancePerLifetimeScope();
			builder.RegisterType<CreateMessageBodyOperation>()
				.Named<IPipelineOperation>(nameof(CreateMessageBodyOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<SetDownloadUrlOperation>()
				.Named<IPipelineOperation>(nameof(SetDownloadUrlOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<PrepareServerUploadOperation>()
				.Named<IPipelineOperation>(nameof(PrepareServerUploadOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<UploadEmailTaskOperation>()
				.Named<IPipelineOperation>(nameof(UploadEmailTaskOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<CreateOutlookLargeFileTaskOperation>()
				.Named<IPipelineOperation>(nameof(CreateOutlookLargeFileTaskOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<LftAddInlineAttachmentsOperation>()
				.Named<IPipelineOperation>(nameof(LftAddInlineAttachmentsOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<LftSendOperation>()
				.Named<IPipelineOperation>(nameof(LftSendOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<AddMissingAttachmentsPipelineOperation>()
				.Named<IPipelineOperation>(nameof(AddMissingAttachmentsPipelineOperation))
				.InstancePerLifetimeScope();
			// ScoreCalculationPipelineOperation is checked by ValidatePolicyHasContentHashes.
			builder.RegisterType<ScoreCalculationPipelineOperation>()
				.Named<IPipelineOperation>(nameof(ScoreCalculationPipelineOperation))
				.InstancePerLifetimeScope()
				.OnActivated(e =>
				{
					e.Instance.Validators.Add(e.Context.ResolveNamed<IPipelineValidator>(nameof(ValidatePolicyHasContentHashes)));
				});
			// The expansion-context and expansion-cache operations come last in the
			// SupportedOperation list too.
			builder.RegisterType<CreateExpansionContextPipelineOperation>()
				.Named<IPipelineOperation>(nameof(CreateExpansionContextPipelineOperation))
				.InstancePerLifetimeScope();
			builder.RegisterType<PersistExpansionCachePipelineOperation>()
				.Named<IPipelineOperation>(nameof(PersistExpansionCachePipelineOperation))
				.InstancePerLifetimeScope();

			// PerformDlpPipelineOperation is registered twice under different keys, and the only
			// difference between the two is the coordinator. The background variant gets
			// "DlpBackgroundCoordinator". Both take the policy information, the DLP settings and
			// the VersionManager singleton through IVersionChangedProvider.
			builder.Register((c, p) => new PerformDlpPipelineOperation(c.ResolveNamed<IDlpMessageCoordinator>(
					"DlpBackgroundCoordinator"),
				c.Resolve<IRequirePolicyInformation>(), c.Resolve<IDlpSettings>(), c.Resolve<IVersionChangedProvider>()))
			.Named<IPipelineOperation>("PerformBackgroundDlpPipelineOperation").InstancePerLifetimeScope();
			// The GUI variant gets "DlpGuiCoordinator". It is the one the send orchestrator
			// appends after the supported operations.
			builder.Register((c, p) => new PerformDlpPipelineOperation(c.ResolveNamed<IDlpMessageCoordinator>(
					"DlpGuiCoordinator"),
				c.Resolve<IRequirePolicyInformation>(), c.Resolve<IDlpSettings>(), c.Resolve<IVersionChangedProvider>()))
			.Named<IPipelineOperation>("PerformGuiDlpPipelineOperation").InstancePerLifetimeScope();

			// Enrichers are keyed by class name. SendPipeline finds them through the Name of its
			// PipelineEnricherAttribute entries, so an attribute name with no matching key here
			// makes resolving SendPipeline throw.
			builder.RegisterType<ProvideMailItemEnricher>()
				   .Named<IPipelineEnricher>(nameof(ProvideMailItemEnricher))
				   .InstancePerLifetimeScope();

			builder.RegisterType<ProvideFlatAddressesEnricher>()
				   .Named<IPipelineEnricher>(nameof(ProvideFlatAddressesEnricher))
				   .InstancePerLifetimeScope();
			builder.RegisterType<MessageSizeCalculatorEnricher>()
				   .Named<IPipelineEnricher>(nameof(MessageSizeCalculatorEnricher))
				   .InstancePerLifetimeScope();
			builder.RegisterType<MailSizeVerifierEnricher>()
				   .Named<IPipelineEnricher>(nameof(MailSizeVerifierEnricher))
				   .InstancePerLifetimeScope();
			builder.RegisterType<ProvideMimeHeaders>()
				   .Named<IPipelineEnricher>(nameof(ProvideMimeHeaders))
				   .InstancePerLifetimeScope();
			// The send executor takes the SwitchPackagerTraceCodes trace source, the
			// "SendPipelineOrchestrator" built below and an IOperationCompleteFinisher. Being per
			// lifetime scope, it is shared by the SendPipeline and PipelineExecutioner resolved in
			// the same scope.
			builder.Register((c, p) => new PipelineOperationExecutor(
				c.Resolve<ITraceSource<SwitchPackagerTraceCodes>>(),
				c.ResolveNamed<IPipelineOrchestrator>("SendPipelineOrchestrator"),
				c.Resolve<IOperationCompleteFinisher>()))
				   .Named<IPipelineOperationExecutor>("SendPipelineOperationExecutor")
				   .InstancePerLifetimeScope();

			// This queue factory is what the send orchestrator is constructed with.
			builder.RegisterType<SendPipelineQueueFactory>().Named<IPipelineQueueFactory>("SendPipelineQueueFactory")
				   .InstancePerLifetimeScope();
			

			// AnalysisLauncher is per dependency; PipelineExecutioner takes one.
			builder.RegisterType<AnalysisLauncher>()
				.As<IAnalysisLauncher>();
			// IUserInterface resolves to PipelineExecutioner. It is per dependency but takes the
			// scope's shared send executor, and it is the user interface that SendPipeline adds to
			// itself.
			builder.Register((c, p) => new PipelineExecutioner(c.Resolve<IDialogLifetimeController>(),
				c.Resolve<IAnalysisLauncher>(),
				c.ResolveNamed<IPipelineOperationExecutor>("SendPipelineOperationExecutor"),
				c.Resolve<IRequirePolicyInformation>(), c.Resolve<ITraceSource<AddinEventIds>>()))
				.As<IUserInterface>();

			// Builds the send orchestrator once per lifetime scope. The supported operations come
			// first, in the order SupportedOperations yields them, and the GUI DLP operation is
			// appended last. The background DLP operation is not added here.
			builder.Register((c, p) =>
			{
				var pipelineOrchestrator = new PipelineOrchestrator(c.ResolveNamed<IPipelineQueueFactory>("SendPipelineQueueFactory"));

				// AddRange copies the references into a new list, so appending the DLP operation
				// leaves the collection held by ISupportedOperation unchanged.
				var operations = new List<IPipelineOperation>();
				operations.AddRange(c.Resolve<ISupportedOperation>().SupportedOperations);
				operations.Add(c.ResolveNamed<IPipelineOperation>("PerformGuiDlpPipelineOperation"));
				pipelineOrchestrator.WithOperations(operations);

				return pipelineOrchestrator;

			}).Named<IPipelineOrchestrator>("SendPipelineOrchestrator").InstancePerLifetimeScope();

			// Builds the named SendPipeline once per lifetime scope. It takes the shared send
			// executor, then adds the IUserInterface, then adds one enricher per
			// PipelineEnricherAttribute on the SendPipeline class.
			builder.Register((c, p) =>
			{
				var userInterface = c.Resolve<IUserInterface>();

				var sendPipeline = new SendPipeline(c.ResolveNamed<IPipelineOperationExecutor>("SendPipelineOperationExecutor"));

				sendPipeline.AddUserInterfaceToPipeline(userInterface);
				
				// GetCustomAttributes with inherit false reads only attributes declared on
				// SendPipeline itself, not those on base classes. Enrichers are added in the order
				// reflection returns the attributes, and with no attributes the pipeline gets
				// none.
				foreach (PipelineEnricherAttribute attribute in typeof(SendPipeline).GetCustomAttributes(typeof(PipelineEnricherAttribute), false))
				{
					sendPipeline.WithEnricher(c.ResolveNamed<IPipelineEnricher>(attribute.Name));

				}

				return sendPipeline;

			}).Named<ISendPipeline>(nameof(SendPipeline)).InstancePerLifetimeScope();

			// Collects the 41 named send operations into one SupportedOperation per lifetime
			// scope. Because the operations share that lifetime, each is the same instance any
			// other resolve in the scope would get. A new send operation needs both a named
			// registration above and a WithOperation line here.
			builder.Register((c, p) =>
			{
				var enqueuedOperation = new SupportedOperation();
				enqueuedOperation
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(DisableTnefPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(LogMessageSizesPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(EmailClassificationPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(BodyFormatterPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreatePackageInfoPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(AddAdditionalRecipientsPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(RemoveAllNormalAttachmentsPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreatePackagePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateDemTextPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(UpdateBodyPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(EmailBodyPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(RemoveAllAttachmentsPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ForceRecipientExpansionPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ConfigureEncryptedSwitchMessagePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ApplyDemTextParametersPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(AttachSwitchFilePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(MailCategoriesPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(SaveEmailPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(AddMapiTagsPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ReplaceBackingFilePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ClearSwitchMessagePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateSwitchHeaderForGatewayPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateSwitchHeaderPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ClientProcessedPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(GatewayProcessedPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(AddAttachmentPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(RemoveAttachmentPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ReplaceLocalBackingFilePipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ApplyDemTextParametersSubjectPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ConfirmSendOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(PrepareServerUploadOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateMessageBodyOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(SetDownloadUrlOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(UploadEmailTaskOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateOutlookLargeFileTaskOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(LftSendOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(ScoreCalculationPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(LftAddInlineAttachmentsOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(AddMissingAttachmentsPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(CreateExpansionContextPipelineOperation)))
					.WithOperation(c.ResolveNamed<IPipelineOperation>(nameof(PersistExpansionCachePipelineOperation)));

				return enqueuedOperation;

			}).As<ISupportedOperation>().InstancePerLifetimeScope();

			// PipelineRegistration registers AttachmentPipeline twice on the same builder, under
			// "AddAttachment" and "RemoveAttachment", each with its own queue factory. Only the
			// string names tell the two apart.
			PipelineRegistration.Create(builder).Register<AttachmentPipeline>("AddAttachment").As<IAttachmentPipeline>()
				.WithFactory<AddAttachmentPipelineQueueFactory>();
			PipelineRegistration.Create(builder).Register<AttachmentPipeline>("RemoveAttachment").As<IAttachmentPipeline>()
			   .WithFactory<RemoveAttachmentQueueFactory>();


			// DlpPipeline is registered twice the same way, and both use DlpPipelineQueueFactory.
			// The string given to As matches one PerformDlpPipelineOperation key: background for
			// "DlpBackground", GUI for "DlpGui".
			PipelineRegistration.Create(builder).Register<DlpPipeline>("DlpBackground").As<IDlpPipeline>(
				   "PerformBackgroundDlpPipelineOperation")
				   .WithFactory<DlpPipelineQueueFactory>();

			PipelineRegistration.Create(builder).Register<DlpPipeline>("DlpGui").As<IDlpPipeline>(
					"PerformGuiDlpPipelineOperation")
				.WithFactory<DlpPipelineQueueFactory>();

			// The mail-compose events implementation is EmptyMailComposeEvents, shared as a
			// singleton.
			builder.RegisterType<EmptyMailComposeEvents>().As<IMailComposeEvents>().SingleInstance();
			builder.RegisterType<MailDataTransfer>().As<IMailDataTransfer>().SingleInstance();
			builder.RegisterType<RawStorageFactory>().As<IRawStorageFactory>().SingleInstance();
			// Mail classification factory and classification resolver are each single shared
			// instances.
			builder.RegisterType<MailClassificationFactory>().As<IMailClassificationFactory>().SingleInstance();
			builder.RegisterType<ClassificationResolver>().As<IClassificationResolver>().SingleInstance();
			

			// Fault-description arguments come from a general provider plus an adapter bound,
			// through the generic interface, to SwitchIdMismatchFault only.
			builder.RegisterType<FaultDescriptionArgumentsProvider>().As<IFaultDescriptionArgumentsProvider>();
			builder.RegisterType<SwitchIdMismatchFaultDescriptionArgumentsAdapter>().As<IFaultDescriptionArgumentsAdapter<SwitchIdMismatchFault>>();

			// One EmailStore instance is shared by every consumer of IEmailStore.
			builder.RegisterType<EmailStore>().As<IEmailStore>().SingleInstance();

			// WrapperEvents is per dependency, while the mail lifetime and managers that follow
			// are singletons.
			builder.RegisterType<WrapperEvents>().As<IWrapperEvents>();
			builder.RegisterType<MailLifetime>().As<IMailLifetime>().SingleInstance();
			builder.RegisterType<OutlookManager>().As<IOutlookManager>().SingleInstance();
			// EmailManager is the single IOperationalMode instance.
			builder.RegisterType<EmailManager>().As<IOperationalMode>().SingleInstance();
			builder.RegisterType<OutlookHandlerFactory>().As<IOutlookHandlerFactory>().SingleInstance();
			// Explorer event handlers are keyed by their event-data and response types through the
			// generic interface, so each event kind resolves its own handler, one per lifetime
			// scope.
			builder.RegisterType<ExplorerReplyAllEventHandler>().As
				<IExplorerEventHandler<ExplorerReplyAllEventData, ExplorerReplyAllEventResponse>>().InstancePerLifetimeScope();
			builder.RegisterType<ExplorerReplyEventHandler>().As
				<IExplorerEventHandler<ExplorerReplyEventData, ExplorerReplyEventResponse>>().InstancePerLifetimeScope();
			builder.RegisterType<ExplorerForwardEventHandler>().As
				<IExplorerEventHandler<ExplorerForwardEventData, ExplorerForwardEventResponse>>().InstancePerLifetimeScope();
			// The inline-response handlers use the single-parameter form of the interface, with
			// event data and no response type.
			builder.RegisterType<ExplorerInlineResponseEventHandler>().As
				<IExplorerEventHandler<ExplorerInlineResponseEventData>>().InstancePerLifetimeScope();
			builder.RegisterType<ExplorerInlineResponseCloseEventHandler>().As
				<IExplorerEventHandler<ExplorerInlineResponseCloseEventData>>().InstancePerLifetimeScope();
			// The wrapper reply and forward handlers are likewise bound to their own event-data
			// types, one per lifetime scope.
			builder.RegisterType<WrapperReplyEventHandler>().As<IWrapperEventsHandler<WrapperReplyEventData>>().InstancePerLifetimeScope();
			builder.RegisterType<WrapperForwardEventHandler>().As<IWrapperEventsHandler<WrapperForwardEventData>>().InstancePerLifetimeScope();
			

			// Services needed for Health Check

			builder.RegisterType<AddinVersionProvider>().As<IAddInVersionProvider>();
			// These version, add-in, registry, configuration and account providers are per
			// dependency, so each resolve reads through a new instance.
			builder.RegisterType<OutlookVersionProvider>().As<IOutlookVersionProvider>();
			builder.RegisterType<OutlookComAddInProvider>().As<IOutlookComAddInProvider>();
			builder.RegisterType<WebView2VersionProvider>().As<IWebView2VersionProvider>();
			builder.RegisterType<SwitchRegistryKeyProvider>().As<ISwitchRegistryKeyProvider>();
			builder.RegisterType<ConfigurationGroupDataProvider>().As<IConfigurationGroupDataProvider>();
			builder.RegisterType<UserAccountProvider>().As<IUserAccountProvider>();
			
			// Model Registrations

			builder.RegisterType<QuestionTypeResolver>().As<IQuestionTypeResolver>();
			// The question builders and DLP question message factories are all per dependency.
			builder.RegisterType<QuestionBuilder>().As<IQuestionBuilder>();
			builder.RegisterType<CommonDlpQuestionMessageFactory>().As<ICommonDlpQuestionMessageFactory>();
			builder.RegisterType<SingleLineDlpQuestionMessageFactory>().As<ISingleLineDlpQuestionMessageFactory>();
			builder.RegisterType<MultiLineDlpQuestionMessageFactory>().As<IMultiLineDlpQuestionMessageFactory>();
			builder.RegisterType<DlpQuestionMessageFactory>().As<IDlpQuestionMessageFactory>();

			// Rbp Ingestion Configuration
			builder.RegisterType<OutlookActivityMonitor>().AsSelf().SingleInstance();
			// One IngestionRateController is exposed as both IIngestionRateAccessor and
			// IIngestionRateAdjuster, so both interfaces reach the same object and whatever state
			// it holds.
			builder.RegisterType<IngestionRateController>()
				.As<IIngestionRateAccessor>()
				.As<IIngestionRateAdjuster>()
				.SingleInstance();

			//Event Watchers
			builder.RegisterType<RegistryEventWatcher>().AsSelf().SingleInstance();

			// DleCache
			builder.RegisterType<ExpansionCacheReader>().As<IExpansionCacheReader>();
			// Cache reader and writer are per dependency, while the initialiser below is a single
			// shared instance.
			builder.RegisterType<ExpansionCacheWriter>().As<IExpansionCacheWriter>();
			builder.RegisterType<ExpansionCacheInitialiser>().As<IExpansionCacheInitialiser>().SingleInstance();
			builder.RegisterType<ExpansionCacheProvider>().As<IExpansionCacheProvider>();
			builder.RegisterType<ExpansionCacheFactory>().As<IExpansionCacheFactory>();
			// Registers the cache object itself, typed as the return type of GetExpansionCache.
			// With the default lifetime, each resolve calls a newly resolved provider again, so
			// this registration does not cache the result.
			builder.Register(c => c.Resolve<IExpansionCacheProvider>().GetExpansionCache()).AsSelf();

			// MailFinder is per dependency.
			builder.RegisterType<MailFinder>().As<IMailFinder>();

			// Returning the builder lets further registrations chain onto the same expression.
			return builder;
		}
	}
}
