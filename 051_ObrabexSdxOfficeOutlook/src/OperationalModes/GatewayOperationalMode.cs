/*
 * Handles the send of an Outlook item when the add-in runs in gateway mode. OnItemSending first
 * lets some sends pass natively: already cancelled sends, sent items, switch-encrypted items
 * without a decrypted copy, and items where the tray/session check returns null. Otherwise it
 * cancels the native send and runs ProcessMessage through an AnalysisLauncher under an Outlook
 * window. ProcessMessage tries completors in order, running DLP processing to obtain DemInfo
 * between them, and returns the first non-null one. That completor's Complete and Cancel then
 * decide the final send result, and JobCompleted reports errors other than cancellation. A
 * temporary folder named by a fresh GUID holds packaging files.
 */
#region Using directives
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Legacy;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using GatewayMode = Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.GatewayMode;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors;
using Obrabex.Sdx.Office.Outlook.SecureMail.Handlers;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Analytic = Obrabex.Sdx.Office.Outlook.Analytic;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using GalaSoft.MvvmLight.Messaging;
#endregion

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    internal sealed class GatewayOperationalMode : SdxBaseOperationalMode
    {
        /// <summary>
        /// Builder shared by every ProcessMessage call; each call re-targets it with
        /// WithAttachmentProperties and WithItemWrapper before asking it for a completor.
        /// </summary>
        private readonly IDemCompletionBuilder _demCompletionBuilder;
        private readonly IControlService _controlService;
        private readonly Common.Diagnostics.ITraceSource<AddinEventIds> _trace;
        /// <summary>
        /// Static, so it holds the most recently launched analysis across all instances; it is
        /// replaced on every send that reaches analysis.
        /// </summary>
        private static AnalysisLauncher _analysisLauncher;
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IDlpMessageCoordinator _dlpMessageCoordinator;

        public GatewayOperationalMode(ISdxItemWrapperFactory itemWrapperFactory,
            IMessenger messenger, 
            IPolicyProvider policyProvider, 
            IEsiSession session,
            IDemCompletionBuilder demCompletionBuilder,
            IControlService controlService,
            IDialogMessageCoordinator dialogMessageCoordinator, 
            IDialogLifetimeController dialogLifetimeController,
            IDlpMessageCoordinator dlpMessageCoordinator,
            Common.Diagnostics.ITraceSource<AddinEventIds> tracer) : 
            base(itemWrapperFactory, messenger, session, policyProvider)
        {
            _demCompletionBuilder = demCompletionBuilder;
            _controlService = controlService;
            _dialogMessageCoordinator = dialogMessageCoordinator;
            _dialogLifetimeController = dialogLifetimeController;
            _dlpMessageCoordinator = dlpMessageCoordinator;
            _trace = tracer;
            // Records the registry gateway settings that apply to this mode when the mode is
            // created.
            _trace.Trace(AddinEventIds.GatewayOperationalMode, Registry.ForceGatewayMode, Registry.MinimumSizeKB);
        }

        public override void OnItemSending(ISdxItemWrapper wrapper, SendResult result)
        {
            // A send already cancelled earlier is left untouched.
            if (result.Cancel)
                return;

            // TNEF is turned off for every send that was not already cancelled, including those
            // that pass through natively below.
            wrapper.SetUseTnef(false);

            // Sent items, and items holding an encrypted switch message with no decrypted
            // counterpart, go out through Outlook's own send unchanged.
            if (wrapper.IsSent || (wrapper.EncryptedSwitchMessage != null && wrapper.DecryptedSwitchMessage == null))
                return;

            // Missing large-file-transfer backing files stop the send before any analysis.
            if (!CheckLargeFileTransferBackingFiles(wrapper))
            {
                result.Cancel = true;
                return;
            }

            // Gives this thread a Windows Forms synchronization context, so that work posted to
            // the current context during analysis runs through the Windows Forms message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemSendingGatewayOperationalMode);            

            // The nullable check has three outcomes: null lets the native send proceed, false ends
            // here unless the switch is disabled for this item, and true continues to analysis.
            var check = CheckTrayRunningSignedInAndSwitchIdMatch(wrapper);

            if (check is null)
                return;

            // From here the native send stays cancelled unless a DemCompletor sets Cancel back to
            // false.
            result.Cancel = true;

            if (((bool)check == false) && (wrapper.SwitchDisabledForItem == false))                            
                return;                            

            // Inline responses live in the explorer window, and other items in their own
            // inspector, so dialogs are parented to whichever window shows the item.
            _dialogLifetimeController.DialogParent = wrapper.IsInlineRepsonse ?
                new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveExplorer()).Handle :
                new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveInspector()).Handle;

            _analysisLauncher = new AnalysisLauncher(_controlService, this);
            // The launcher doubles as the window the lifetime controller hides while dialogs are
            // shown.
            _dialogLifetimeController.WindowToHide = (ICanHideWindow)_analysisLauncher;
            _analysisLauncher.ConfigureAnalysis(new AnalysisLauncher.Job(() => ProcessMessage(wrapper)));
            _analysisLauncher.Completed = JobCompleted;
            // If Launch returns anything that is not a DemCompletor, no completion runs and the
            // send remains cancelled.
            var demCompletor = _analysisLauncher.Launch(_dialogLifetimeController.DialogParent) as DemCompletor;
            if (demCompletor != null)
            {
                try
                {
                    demCompletor.Complete();
                    // Cancel is copied only after Complete succeeds, so a throwing Complete leaves
                    // the send cancelled.
                    result.Cancel = demCompletor.Cancel;
                }
                catch (Exception error) {
                    JobCompleted(error, null);
                }
            }
        }

        /// <summary>
        /// Ends an analysis either way: an OperationCanceledException counts as a user cancel and
        /// is only traced, while any other exception is logged, dumped and shown to the user.
        /// </summary>
        private void JobCompleted(Exception error, ITaskHardDelete hardDelete)
        {
            if (error != null)
            {
                if (error is OperationCanceledException == false)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.GatewayOperationalModeSendingError1, error.ToString());
                    ErrorMessageHandler.DumpException(error);

                    // The error dialog is shown synchronously on the UI dispatcher, because the
                    // failure may be reported from another thread.
                    GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(
                        () => _dialogMessageCoordinator.ShowError(
                            FileReaderCache.ObrabexFileReader["ErrorSending"], error.Message));                    
                }
                // The trace flag records whether the job ended with an exception, cancellation
                // included.
                Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemEncryptedSendingComplete, true);
            }
            else
            {
                Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemEncryptedSendingComplete, false);
            }
        }

        /// <summary>
        /// Returns the first applicable completor in a fixed order: size-based, plain-text DEM,
        /// forced gateway upload, then body or attachment packaging. A NullCompletor is returned
        /// when none applies.
        /// </summary>
        private DemCompletor ProcessMessage(ISdxItemWrapper wrapper)
        {
            // The same GUID names the temp folder and is passed to the body/attach packager as its
            // root folder.
            var rootFolder = Guid.NewGuid();
            var tempFolder = Internal.Utilities.GetTemporaryFolder(rootFolder);

            try
            {
                var demInfo = default(DataContracts.DemInfo);
                var attachmentProperties = new AttachmentProperties(Obrabex.Sdx.Office.Outlook.Send.Abstractions.SdxItemWrapperAbstraction.CreateForWrapper(wrapper));
                Globals.SwitchAddin.Trace(
                    AddinEventIds.GatewayModeMinimumSizeKbCalculation6,
                    attachmentProperties.MessageSize, attachmentProperties.AttachmentsSizeInKb, attachmentProperties.MessageSizeTotalSizeKb, Registry.MinimumSizeKB, attachmentProperties.ExchangeMaxSubmitMessageSize, Registry.ForceGatewayMode);

                var demCompletor = _demCompletionBuilder
                    .WithAttachmentProperties(attachmentProperties)
                    .WithItemWrapper(wrapper);

                // Size rules are checked before any DLP work, using the registry maximum size and
                // MinimumSizeKB.
                var hardcodedRbpCompletor = demCompletor.CreateIfRequired(attachmentProperties.ExceedsRegistryMaxSize(),Registry.MinimumSizeKB);              
                if (hardcodedRbpCompletor != null) return hardcodedRbpCompletor;

                // The DEM policy decides whether distribution lists are expanded when the compose
                // change message is built.
                var expansion = Session.Policies().GetDemPolicy().RequiresExpandedDistributionLists();
                var composeChangeMessage = wrapper.As<IRiskBasedProtection>()
                    .GetComposeChangeMessage(expansion);

                var containerAnalyser = new SwitchOutlookPackager(Guid.Empty, Session, _dialogLifetimeController);
                containerAnalyser.SetWrapper(wrapper);
                var container = containerAnalyser.GetContainer(wrapper, tempFolder);
                // The flattened recipient list supplies SMTP addresses for DEM selection and is
                // reused for plain-text packaging.
                var allRecipients = composeChangeMessage.Content.Recipients.Flatten().ToArray();
                var selectionParameters = containerAnalyser.CreateDemSelectionParameters(allRecipients.Select(x => x.Smtp), composeChangeMessage.Content.ExpansionState);

                demInfo = null;

                // Get mime headers to support header derived rbp rules.
                selectionParameters.MimeHeaders = Mapi.MimeHeaderBuilder.Create(Mapi.PropertyAccessorFinder.Find(wrapper))
                                        .WithAipHeaders()
                                        .WithReferencesHeaders()
                                        .WithInReplyToHeaders()
                                        .Build();
                // Details are requested only when the wrapper is an IRiskBasedProtection whose
                // side panel is visible.
                var rbpRuleMatchParameters = RiskBasedProtection.Builders.EmailRbpContextBuilder
                    .Create()
                    .WithSent(wrapper.IsSendPressed)
                    .WithContentRequired(true)
                    .WithDetailsRequired(wrapper is IRiskBasedProtection rbp && rbp.SidePanelVisible)
                    .WithForward(wrapper.IsForward)
                    .WithReply(wrapper.IsReply)
                    .Build();
                var expansionContext = ServiceLocator.GetInstance<IExpansionCacheWrapper>().CreateContext(CreateExpansionContextParameters.Create(
                    RiskBasedProtection.Builders.RecipientBuilder.CreateFrom(composeChangeMessage.Recipients).Build(), Session.Policies().GetDemPolicy(),
                    composeChangeMessage.SendingFromAddress, composeChangeMessage.SendingSenderAddress, _trace));
                // Success yields the DemInfo or null; a failure result is rethrown here, so it
                // reaches the catch below.
                var dlpResult = _dlpMessageCoordinator.DoDlpProcessing(new DlpProcessingParameters(composeChangeMessage,selectionParameters, Analytic.Context.InspectorAnalyticsContext.SessionEntry(wrapper),rbpRuleMatchParameters, expansionContext));
                dlpResult.Match(
                    success => demInfo = success.DemInfo.ValueOrDefault(() => null),
                    error => { throw error; });
                // A DLP result with no DemInfo is treated as the user cancelling, which keeps the
                // temp folder and suppresses the error dialog.
                if (demInfo == null) throw new OperationCanceledException("Wizard Cancelled");


                demCompletor.WithDemInfo(demInfo);
                // The item takes the security label of the active DEM as its classification.
                wrapper.ClassificationId = demInfo.ActiveDemInfo.SecurityLabelId;

                // Callback if required after we know the dem type
                if ((hardcodedRbpCompletor = demCompletor.CreateIfEmailPlainTextDemType(demInfo.MatchesType())) != null)
                {
                    // For plain-text DEM types, the item's inner views are refreshed from a fresh
                    // package before the completor is returned.
                    var packager = new SwitchOutlookPackager(Guid.Empty, Session, _dialogLifetimeController);
                    var packageInfo = packager.GetPackageInfo(wrapper, demInfo, container, allRecipients, tempFolder);
                    packager.UpdateInnerViews(packageInfo, wrapper);

                    return hardcodedRbpCompletor;
                }

                // At this point we should be in body or attach type so check that we have supported inner format
                SwitchOutlookPackager.EnsureSupportedInnerFormat(wrapper);

                // Hard-coded gateway upload required?
                if ((hardcodedRbpCompletor = demCompletor.CreateIfBodyOrAttachmentDemType(demInfo.MatchesType(), (GatewayMode)Registry.ForceGatewayMode)) != null)
                    return hardcodedRbpCompletor;

                // Attempt body or attach
                var modeOutlookPackager = new SwitchOutlookPackager(container, demInfo, rootFolder, Session, _dialogLifetimeController, _controlService, _trace);
                // Body or attachment packaging uses the container and root folder prepared above;
                // after completion the original item is hard-deleted.
                if ((hardcodedRbpCompletor = demCompletor.Create(modeOutlookPackager)) != null)
                {
                    hardcodedRbpCompletor.PostCompletion = () => HardDelete(wrapper);
                    return hardcodedRbpCompletor;
                }
            }
            catch (Exception error)
            {
                // Cancellation leaves the temp folder in place; any other failure deletes it
                // before rethrowing.
                if (error is OperationCanceledException == false)
                {
                    DeleteTemporyFiles(delete: true, tempFolder);
                }
                throw;
            }

            // Reached only when no completor applied, so the temp files are no longer needed.
            DeleteTemporyFiles(delete: true, tempFolder);
            return new NullCompletor(null, false);
        }        
    }
}
