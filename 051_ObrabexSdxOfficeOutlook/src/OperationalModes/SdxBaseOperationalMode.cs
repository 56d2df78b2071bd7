/*
 * Wraps Outlook items, inspectors and explorers in wrapper objects, keeps them in three lists, and
 * routes their events (open, send, reply, forward, inline response, close) into shared checks. New
 * inspectors and explorer inline responses register item wrappers through AddItemWrapper, which
 * subscribes this class's handlers. Close handlers unsubscribe those handlers, dispose the
 * wrappers and remove them from the lists. Reply and forward paths start an analytics mail
 * session, check sign-in and the parent's sensitivity, then mark the child wrapper as a reply or
 * forward. Sending saves the item, may show a policy-driven confirmation, then calls the
 * overridable OnItemSending; subclasses also reuse the sign-in, sender-match, attachment and
 * hard-delete helpers.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    using AddinExpress.MSO;
    using Autofac;
    using Obrabex.Common.Diagnostics;
    using Obrabex.ControlLibraries.DynamicTextControl;
    using Obrabex.ControlLibraries.SecureMail.Windows;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
    using Obrabex.libraries.OutlookDeveloperFramework.Com;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using Obrabex.Sdx.Office.Outlook.Analytic.Context;
    using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.Internal.Hooks;
    using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
    using Obrabex.Sdx.Office.Outlook.Mapi;
    using Obrabex.Sdx.Office.Outlook.Properties;
    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
    using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
    using Obrabex.Sdx.Office.Outlook.Views;
    using Obrabex.Sdx.Office.Outlook.Wrappers;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
    using GalaSoft.MvvmLight.Messaging;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages;
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Exception = System.Exception;
    using System.Threading.Tasks;
    using Microsoft.Office.Interop.Outlook;
    using Task = System.Threading.Tasks.Task;
    using Obrabex.Libraries.SessionManagement;
    using CommonServiceLocator;
    using Obrabex.ControlLibraries.Authentication.Services;

    internal abstract partial class SdxBaseOperationalMode : IOperationalMode, ITaskHardDelete
    {
        /// <summary>
        /// Must be assigned before any instance is constructed, because the constructor resolves
        /// the dialog coordinator from it. It is also used later to resolve the email journey, the
        /// SSO factory and the messenger.
        /// </summary>
        public static IServiceLocator ServiceLocator { get; set; }

        /// <summary>
        /// Holds one wrapper per Outlook item, matched by Item.Equals. GetWrapperForItem and
        /// AddItemWrapper lock on this list. DisposeItemWrapper does not remove entries, so every
        /// disposal path also removes the wrapper from this list itself.
        /// </summary>
        protected readonly List<ISdxWrapper> ItemWrappers = new List<ISdxWrapper>();

        /// <summary>
        /// Filled by OnNewInspector while it holds a lock on this list, and emptied by
        /// InspectorWrapperClosed and ReleaseAllWrappers.
        /// </summary>
        protected readonly List<SdxInspectorWrapper> InspectorWrappers = new List<SdxInspectorWrapper>();

        /// <summary>
        /// Filled by OnNewExplorer and emptied by OnExplorerWrapperClosed and ReleaseAllWrappers.
        /// Entries are found by Item.Equals or by their Id.
        /// </summary>
        protected readonly List<SdxExplorerWrapper> ExplorerWrappers = new List<SdxExplorerWrapper>();

        /// <summary>
        /// Builds the wrapper for an Outlook item. If the result is not an ISdxItemWrapper, it is
        /// still stored but gets no event subscriptions; if the result is null, nothing is stored.
        /// </summary>
        protected readonly ISdxItemWrapperFactory ItemWrapperFactory;

        protected readonly IMessenger Messenger;

        /// <summary>
        /// Queried for sign-in status, policies, user account info and the risk-based protection
        /// server address.
        /// </summary>
        protected IEsiSession Session;

        private readonly IPolicyProvider _policyProvider;
        /// <summary>
        /// Read as the parent message by the explorer reply and forward paths and by
        /// ConfigureEmailState. It supplies the sensitivity check and the encryption-label
        /// decision.
        /// </summary>
        private MailItem _previousItem;

        /// <summary>
        /// Resolved once in the constructor and used for every error, warning and confirmation
        /// dialog except the send-confirmation prompt.
        /// </summary>
        private IDialogMessageCoordinator _dialogMessageCoordinator;
        
        /// <summary>
        /// Stores the injected collaborators. The dialog coordinator comes from the static
        /// ServiceLocator, so that locator must be set first.
        /// </summary>
        protected SdxBaseOperationalMode(ISdxItemWrapperFactory itemWrapperFactory, IMessenger messenger, IEsiSession session, IPolicyProvider policyProvider)
        {
            ItemWrapperFactory = itemWrapperFactory;
            Messenger = messenger;
            Session = session;
            _policyProvider = policyProvider;
            _dialogMessageCoordinator = ServiceLocator.GetInstance<IDialogMessageCoordinator>();
        }

        /// <summary>
        /// Linear search; returns null when no wrapper holds this inspector. It takes no lock of
        /// its own, but OnNewInspector calls it while already holding the InspectorWrappers lock.
        /// </summary>
        private SdxInspectorWrapper GetWrapperForInspector(Inspector inspector)
        {
            return InspectorWrappers.FirstOrDefault(i => i.Item.Equals(inspector));
        }

        /// <summary>
        /// Returns the first wrapper whose Item equals the given object, or null. C# locks are
        /// re-entrant, so AddItemWrapper can call this while it already holds the same lock.
        /// </summary>
        public ISdxWrapper GetWrapperForItem(object item)
        {
            lock (ItemWrappers)
            {
                return ItemWrappers.FirstOrDefault(i => i.Item.Equals(item));
            }
        }

        public SdxExplorerWrapper GetWrapperForExplorer(object explorer)
        {
            lock (ExplorerWrappers)
            {
                return ExplorerWrappers.FirstOrDefault(i => i.Item.Equals(explorer));
            }
        }

        /// <summary>
        /// Empty hook that AddItemWrapper subscribes to each wrapper's Opening event, for
        /// subclasses to override. CancelWrapperOpening detaches it and attaches a cancelling
        /// handler instead.
        /// </summary>
        public virtual void OnItemOpening(ISdxItemWrapper wrapper, CancelEventArgs args)
        {
        }

        /// <summary>
        /// Wraps the new reply item and records a Reply or ReplyAll step in its analytics session.
        /// Blocks the reply when the parent's decrypted message carries a non-zero sensitivity;
        /// otherwise marks the child as a reply. For example, a parent with sensitivity 2 shows the
        /// reply-prevention dialog and sets Cancel to true.
        /// </summary>
        public virtual void OnItemReplying(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs, bool replyAll)
        {
            Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemReplying1, replyAll ? "all" : string.Empty);
            // Passing false records the child as not inline. If the item is already wrapped, the
            // existing wrapper's inline flag is reset to false.
            var childwrapper = AddItemWrapper(item, false).As<ISdxItemWrapper>();
            if (childwrapper != null)
            {
                InspectorAnalyticsContext.Create().CreateMailSession(childwrapper, ServiceLocator.GetInstance<IEmailJourney>());
                if (replyAll)
                    InspectorAnalyticsContext.SessionEntry(childwrapper).ReplyAll();
                else
                    InspectorAnalyticsContext.SessionEntry(childwrapper).Reply();
                // Cancel is assigned outright, so a passing check overwrites any Cancel value set
                // earlier on these arguments.
                cancelEventArgs.Cancel = !CheckSensitivityReply(parent.DecryptedSwitchMessage, false);
                if (!cancelEventArgs.Cancel)
                    childwrapper.SetReply(ShouldSetEncryptionLabel(parent));
            }
        }

        /// <summary>
        /// Same flow as OnItemReplying, but records a Forward step, uses the forward wording in the
        /// sensitivity dialog and marks the child with SetForward.
        /// </summary>
        public virtual void OnItemForwarding(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs, bool arg4)
        {
            Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemForwarding);
            var childwrapper = AddItemWrapper(item, false).As<ISdxItemWrapper>();
            if (childwrapper != null)
            {
                InspectorAnalyticsContext.Create().CreateMailSession(childwrapper, ServiceLocator.GetInstance<IEmailJourney>());
                InspectorAnalyticsContext.SessionEntry(childwrapper).Forward();
                cancelEventArgs.Cancel = !CheckSensitivityReply(parent.DecryptedSwitchMessage, true);
                if (!cancelEventArgs.Cancel)
                    childwrapper.SetForward(ShouldSetEncryptionLabel(parent));
            }
        }

        /// <summary>
        /// Runs three steps in order: save the item, ask for send confirmation, then call
        /// OnItemSending. Each later step runs only when the previous steps left sendResult.Cancel
        /// false.
        /// </summary>
        public void ItemSending(ISdxItemWrapper wrapper, SendResult sendResult)
        {
            try
            {
                // Runs wrapper.Save through Internal.Timed.Trace with the sending-save event id.
                Internal.Timed.Trace(wrapper.Save, AddinEventIds.SdxWrapperItemSendingSave);
            }
            catch (COMException comex)
            {
                // A COMException with exactly this HResult cancels the send without a dialog. Any
                // other COM error is rethrown to the caller of ItemSending.
                if (comex.HResult == -2147467260)
                    sendResult.Cancel = true;
                else
                    throw;
            }

            if (!sendResult.Cancel)
                ShouldConfirmSend(wrapper, sendResult);

            if (!sendResult.Cancel)
                OnItemSending(wrapper, sendResult);
        }

        public virtual void OnItemSending(ISdxItemWrapper wrapper, SendResult sendResult)
        {
        }

        /// <summary>
        /// Sets up a newly opened inspector. Submitted outbox items are skipped. Otherwise it
        /// registers the inspector wrapper, registers or reuses the item wrapper, optionally adds
        /// risk-based protection, and may register drag-and-drop for large file transfer.
        /// </summary>
        public virtual void OnNewInspector(object insp)
        {
            var inspector = insp as Inspector;
            lock (InspectorWrappers)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.OnNewInspector);
                var item = inspector.CurrentItem;
                // A MailItem that has an EntryID and is marked Submitted is already queued for
                // sending. The item is released and nothing is wrapped.
                if (item is MailItem mail && !mail.EntryID.IsNullOrEmpty() && mail.Submitted)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.ItemInOutbox);
                    Marshal.ReleaseComObject(item);
                    return;
                }

                var inspectorWrapper = GetWrapperForInspector(inspector);
                if (inspectorWrapper == null)
                {
                    // ValueOrDefault yields null when no wrapper can be made. Closed is subscribed
                    // only for a wrapper that is actually added.
                    inspectorWrapper = SdxInspectorWrapper.GetWrapperFor(inspector).ValueOrDefault(() => null);
                    if (inspectorWrapper != null)
                    {
                        inspectorWrapper.Closed += InspectorWrapperClosed;
                        InspectorWrappers.Add(inspectorWrapper);
                    }
                }

                // A first-time item gets an analytics session, sign-in check and reply/forward
                // state. An item that already has a mail wrapper only has its inline flag cleared,
                // since it is now shown in an inspector.
                var itemWrapper = GetWrapperForItem(item).As<ISdxItemWrapper>();
                if (itemWrapper == null)
                {
                    itemWrapper = AddItemWrapper(item, false).As<ISdxItemWrapper>();
                    InspectorAnalyticsContext.Create().CreateMailSession(itemWrapper, ServiceLocator.GetInstance<IEmailJourney>());
                    InspectorAnalyticsContext.SessionEntry(itemWrapper).NewMailInspector();
                    // Only unsent mail counts as composing a new email in analytics.
                    if (item is MailItem m && !m.Sent)
                        InspectorAnalyticsContext.SessionEntry(itemWrapper).ComposeNewEmail();
                    if (itemWrapper != null)
                    {
                        // The return value is ignored here. A cancel outcome takes effect because
                        // CheckSignedIntoSwitch swaps the wrapper's Opening handler for one that
                        // cancels.
                        CheckSignedIntoSwitch(itemWrapper);
                        ConfigureEmailState(itemWrapper);
                    }
                }
                else
                    if (itemWrapper as SdxMailItemWrapper != null)
                    (itemWrapper as SdxMailItemWrapper).IsInlineRepsonse = false;

                // Risk-based protection is added only when the wrapper supports it, ShouldEnable
                // returns true and the session reports a non-empty server address.
                var rbpProvider = GetWrapperForItem(item).As<IRiskBasedProtection>();
                if (rbpProvider != null && rbpProvider.ShouldEnable())
                {
                    if (!String.IsNullOrEmpty(Session.Perform().GetRiskBasedProtectionServer()))
                    {
                        rbpProvider.AddRiskBasedProtection().AddNotifier();
                    }
                }

                // The item reference from CurrentItem is released here. The later drag-and-drop
                // condition and callback use itemWrapper and the inspector, not this local item.
                Marshal.ReleaseComObject(item);
                // Drag-and-drop is registered only when all of the following hold: the user is
                // signed in; the DEM policy has a ServerUpload mechanism; the large file transfer
                // mode is not Off; a wrapper exists and is unsent; the factory supports large file
                // transfer; protection is not disabled for the item; and the LargeFileDragDrop
                // registry setting is on.
                if (Session.Query().IsSignedIn && Session.Policies().GetDemPolicy().Mechanisms
                    .FirstOrDefault(m => m.Configuration is ServerUpload_DEMConfiguration) != null &&
                    Registry.LargeFileTransferMode != LargeFileTransferMode.Off &&
                    itemWrapper != null && !itemWrapper.IsSent &&
                    OperationalModeFactory.SupportsLargeFileTransfer() &&
                    !itemWrapper.SwitchDisabledForItem && Registry.LargeFileDragDrop)
                {
                    // Each dropped file becomes a large file transfer attachment. An
                    // OperationCanceledException quietly stops the remaining files in that drop,
                    // because the loop sits inside the try.
                    DragAndDropHook.RegisterInspector(inspector, files =>
                    {
                        try
                        {
                            foreach (var file in files)
                                itemWrapper.AttachmentsViewModel.AddLftAttachment(file);                            
                        }
                        catch (OperationCanceledException)
                        {

                        }
                    });
                }
            }
        }

        /// <summary>
        /// Tears down in order: the mail item's wrapper and analytics session, the drag-and-drop
        /// registration, then the inspector wrapper. It then refreshes the explorer selection. When
        /// CurrentItem is not a MailItem, no item wrapper is disposed here.
        /// </summary>
        private void InspectorWrapperClosed(SdxInspectorWrapper wrapper)
        {
            if (wrapper?.Item is Inspector insp)
            {
                var item = insp.CurrentItem as MailItem;
                if (item != null)
                {
                    var itemWrapper = GetWrapperForItem(item).As<ISdxItemWrapper>();
                    if (itemWrapper != null)
                    {
                        InspectorAnalyticsContext.DisposeMailSession(itemWrapper);
                        itemWrapper.As<IPreview>()?.PreviewViewModel?.Clear();
                        // Unsubscribes the same four handlers that AddItemWrapper attached, so the
                        // disposed wrapper cannot call back into this class.
                        itemWrapper.Opening -= OnItemOpening;
                        itemWrapper.Sending -= ItemSending;
                        itemWrapper.Replying -= OnItemReplying;
                        itemWrapper.Forwarding -= OnItemForwarding;
                        itemWrapper.Dispose();
                        ItemWrappers.Remove(itemWrapper);
                        itemWrapper = null;
                    }

                    Marshal.ReleaseComObject(item);
                }

                DragAndDropHook.UnRegisterInspector(insp);
                DisposeInspectorWrapper(wrapper);
                InspectorWrappers.Remove(wrapper);
                wrapper = null;
                // Feeds the active explorer's first selected item back through the selection
                // handler after the window closes.
                RefreshExplorerSelection();
            }
        }

        /// <summary>
        /// Detaches Closed before disposing, so disposal cannot raise InspectorWrapperClosed again.
        /// </summary>
        private void DisposeInspectorWrapper(SdxInspectorWrapper inspectorWrapper)
        {
            inspectorWrapper.Closed -= InspectorWrapperClosed;
            inspectorWrapper.Dispose();
        }

        /// <summary>
        /// Returns true when there is no decrypted message, no Sensitivity value, or a value of 0.
        /// Any other value shows an error and returns false. The forward flag only chooses the
        /// message text: with value 3 and forward true, the forward-prevention text is shown.
        /// </summary>
        private bool CheckSensitivityReply(DecryptedSwitchMessage decryptedSwitchMessage, bool forward)
        {
            if (decryptedSwitchMessage != null && decryptedSwitchMessage.Sensitivity != null && decryptedSwitchMessage.Sensitivity.Value != 0L)
            {
                TaskDialogs.ShowErrorMessage(FileReaderCache.ObrabexFileReader["SensitivityPreventionTitle"],
                    forward
                        ? FileReaderCache.ObrabexFileReader["SensitivityPreventionForward"]
                        : FileReaderCache.ObrabexFileReader["SensitivityPreventionReply"], TaskDialogCommonButtons.Ok);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reuses an existing wrapper after updating its inline flag. Otherwise it asks the
        /// factory, subscribes the four item events when the result is an ISdxItemWrapper, stores
        /// any non-null result, and returns null when the factory gives nothing. The whole
        /// lookup-and-add runs under one lock, so concurrent calls cannot store two wrappers for
        /// the same item.
        /// </summary>
        public ISdxWrapper AddItemWrapper(object item, bool inLineResponse)
        {
            lock (ItemWrappers)
            {
                var existingWrapper = GetWrapperForItem(item).As<ISdxItemWrapper>();
                if (existingWrapper != null)
                {
                    existingWrapper.IsInlineRepsonse = inLineResponse;
                    return existingWrapper;
                }

                var wrapper = ItemWrapperFactory.GetWrapperFor(item);
                var sdxItemWrapper = wrapper.As<ISdxItemWrapper>();
                if (sdxItemWrapper != null)
                {
                    sdxItemWrapper.Opening += OnItemOpening;
                    sdxItemWrapper.Sending += ItemSending;
                    sdxItemWrapper.Replying += OnItemReplying;
                    sdxItemWrapper.Forwarding += OnItemForwarding;
                }

                if (wrapper != null)
                {
                    ItemWrappers.Add(wrapper);
                    return wrapper;
                }

                return null;
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the wrapper with this Id, but leaves it in ItemWrappers.
        /// Callers remove it themselves with RemoveAll, Remove or Clear. Entries that are not
        /// ISdxItemWrapper are not disposed here.
        /// </summary>
        protected void DisposeItemWrapper(Guid id)
        {
            var wrapper = ItemWrappers.FirstOrDefault(x => x.Id.Equals(id)).As<ISdxItemWrapper>();
            if (wrapper != null)
            {
                wrapper.Opening -= OnItemOpening;
                wrapper.Sending -= ItemSending;
                wrapper.Replying -= OnItemReplying;
                wrapper.Forwarding -= OnItemForwarding;
                wrapper.Dispose();
            }
        }

        /// <summary>
        /// Creates a wrapper for the explorer, hooks its inline-response, selection and close
        /// events to this class, and stores it under the explorer lock.
        /// </summary>
        public void OnNewExplorer(Explorer explorer)
        {
            lock (ExplorerWrappers)
            {
                var newExplorer = new SdxExplorerWrapper(explorer, Session);
                newExplorer.InlineResponse += OnExplorerInlineResponse;
                newExplorer.InlineResponseClose += OnExplorerInlineResponseClose;
                newExplorer.OnSelectionChanged += OnExplorerSelectionChanged;
                newExplorer.Closed += OnExplorerWrapperClosed;
                ExplorerWrappers.Add(newExplorer);
            }
        }

        /// <summary>
        /// Checks sign-in first. Because of the short-circuit, the sensitivity dialog does not
        /// appear once sign-in has already cancelled. The parent for both the sensitivity check and
        /// the label is _previousItem.
        /// </summary>
        private void ExplorerReply(ISdxItemWrapper wrapper, ref bool cancel)
        {
            cancel = !CheckSignedIntoSwitch(wrapper);
            cancel = cancel || !CheckSensitivityReply(SwitchItemProperties.GetSwitchDecrypted(_previousItem.ItemProperties), true);
            if (!cancel)
            {
                wrapper.SetReply(ShouldSetEncryptionLabel(_previousItem));
            }
        }

        /// <summary>
        /// Wraps the inline reply-all as an inline response, logs ReplyAll in analytics, then
        /// applies the shared explorer reply checks through the ref cancel flag.
        /// </summary>
        private void OnExplorerReplyAll(object response, ref bool cancel)
        {
            var newWrapper = AddItemWrapper(response, true).As<ISdxItemWrapper>();
            if (newWrapper != null)
            {
                InspectorAnalyticsContext.Create().CreateMailSession(newWrapper, ServiceLocator.GetInstance<IEmailJourney>());
                InspectorAnalyticsContext.SessionEntry(newWrapper).ReplyAll();
                ExplorerReply(newWrapper, ref cancel);
            }
        }

        /// <summary>
        /// Same as OnExplorerReplyAll but logs a plain Reply step.
        /// </summary>
        private void OnExplorerReply(object response, ref bool cancel)
        {
            var newWrapper = AddItemWrapper(response, true).As<ISdxItemWrapper>();
            if (newWrapper != null)
            {
                InspectorAnalyticsContext.Create().CreateMailSession(newWrapper, ServiceLocator.GetInstance<IEmailJourney>());
                InspectorAnalyticsContext.SessionEntry(newWrapper).Reply();
                ExplorerReply(newWrapper, ref cancel);
            }
        }

        /// <summary>
        /// Mirrors ExplorerReply but marks the wrapper with SetForward instead of SetReply.
        /// </summary>
        private void OnExplorerForward(object response, ref bool cancel)
        {
            var newWrapper = AddItemWrapper(response, true).As<ISdxItemWrapper>();
            if (newWrapper != null)
            {
                InspectorAnalyticsContext.Create().CreateMailSession(newWrapper, ServiceLocator.GetInstance<IEmailJourney>());
                InspectorAnalyticsContext.SessionEntry(newWrapper).Forward();
                cancel = !CheckSignedIntoSwitch(newWrapper);
                cancel = cancel || !CheckSensitivityReply(SwitchItemProperties.GetSwitchDecrypted(_previousItem.ItemProperties), true);
                if (!cancel)
                {
                    newWrapper.SetForward(ShouldSetEncryptionLabel(_previousItem));
                }
            }
        }

        /// <summary>
        /// Matches inline wrappers by reference equality with the closed item, not by Equals. It
        /// collects Ids first and removes them after the loop, because removing from ItemWrappers
        /// during the LINQ enumeration would throw an InvalidOperationException.
        /// </summary>
        private void OnExplorerInlineResponseClose(object o)
        {
            List<Guid> toRemove = new List<Guid>();

            foreach (ISdxItemWrapper itemWrapper in
                ItemWrappers.Select(openWrapper => openWrapper.As<ISdxItemWrapper>()).Where(
                    itemWrapper => itemWrapper != null && itemWrapper.IsInlineRepsonse && itemWrapper.Item == o))
            {
                toRemove.Add(itemWrapper.Id);
                DisposeItemWrapper(itemWrapper.Id);
                InspectorAnalyticsContext.DisposeMailSession(itemWrapper);
            }
            ItemWrappers.RemoveAll(w => toRemove.Contains(w.Id));
        }
        /// <summary>
        /// Only unsent items are configured. The MAPI reply flag is checked before the forward
        /// flag, so a reply takes precedence when both are read as pressed.
        /// </summary>
        void ConfigureEmailState(ISdxItemWrapper sdxItemWrapper)
        {
            if (!sdxItemWrapper.IsSent)
            {

                PropertyAccessor pa = (sdxItemWrapper.Item as MailItem)?.PropertyAccessor;
                if (MapiReader.IsReplyPressed(pa))
                {
                    sdxItemWrapper.SetReply(ShouldSetEncryptionLabel(_previousItem));
                }
                else if (MapiReader.IsForwardPressed(pa))
                {
                    sdxItemWrapper.SetForward(ShouldSetEncryptionLabel(_previousItem));
                }
            }
        }
        /// <summary>
        /// Wraps an item shown as an inline response in the explorer and logs the step in
        /// analytics. Unsent items also get risk-based protection when a server is configured.
        /// </summary>
        private void OnExplorerInlineResponse(object item)
        {
            // Read before AddItemWrapper, which overwrites the flag of a wrapper it already holds.
            var configured = GetWrapperForItem(item).As<ISdxItemWrapper>()?.IsInlineRepsonse == true;
            var wrapper = AddItemWrapper(item, true).As<ISdxItemWrapper>();
            if (wrapper != null)
            {
                InspectorAnalyticsContext.SessionEntry(wrapper).InlineResponse();
                // State is configured only the first time the item becomes inline; the flag is set
                // right after.
                if (!configured)
                    ConfigureEmailState(wrapper);
                wrapper.IsInlineRepsonse = true;
                if (!wrapper.IsSent)
                {
                    if (!String.IsNullOrEmpty(Session.Query().GetRiskBasedProtectionServer()))
                    {
                        wrapper.As<IRiskBasedProtection>().AddRiskBasedProtection().AddNotifier();
                        // The compose side region's current form, if it is an RbpSideRegion, gets
                        // the messenger from the service locator.
                        RbpSideRegion rbpPanel = Globals.SwitchAddin.RbpComposeSideRegion?.GetCurrentForm() as RbpSideRegion;
                        if (rbpPanel != null)
                            rbpPanel.Messenger = ServiceLocator.GetInstance<IMessenger>();
                    }
                }
            }
        }
        /// <summary>
        /// Looks the wrapper up by Id, disposes it, removes it and refreshes the selection. An
        /// unknown Id does nothing.
        /// </summary>
        private void OnExplorerWrapperClosed(Guid id)
        {
            var wrapper = ExplorerWrappers.FirstOrDefault(i => i.Id == id);
            if (wrapper != null)
            {
                DisposeExplorerWrapper(wrapper);
                ExplorerWrappers.Remove(wrapper);
                RefreshExplorerSelection();
            }
        }

        /// <summary>
        /// Exceptions are logged rather than rethrown, so ReleaseAllWrappers can continue past a
        /// wrapper that fails to dispose.
        /// </summary>
        private void DisposeExplorerWrapper(SdxExplorerWrapper explorerWrapper)
        {
            try
            {
                explorerWrapper.InlineResponse -= OnExplorerInlineResponse;
                explorerWrapper.InlineResponseClose -= OnExplorerInlineResponseClose;
                explorerWrapper.OnSelectionChanged -= OnExplorerSelectionChanged;
                explorerWrapper.Closed -= OnExplorerWrapperClosed;
                explorerWrapper.Dispose();
            }
            catch (Exception ex)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.FailedToDisposeWrapper1, ex.ToString());
            }
        }

        /// <summary>
        /// Both COM objects are released by the using blocks. Outlook collections are 1-based, so
        /// index 1 is the first selected item. COM errors while reading the selection are ignored.
        /// </summary>
        private void RefreshExplorerSelection()
        {
            using (ComObjectWrapper<Explorer> explorer = ((_Application)Globals.SwitchAddin.Application).ActiveExplorer().WithComCleanup())
            {
                if (explorer.Resource == null)
                    return;
                try
                {
                    using (ComObjectWrapper<Selection> selection = ((_Explorer)explorer.Resource).Selection.WithComCleanup())
                    {
                        if (explorer.Resource != null && selection.Resource.Count > 0)
                            OnExplorerSelectionChanged(selection.Resource[1]);
                    }
                }
                catch (COMException)
                {
                }
            }
        }

        /// <summary>
        /// Returns true to proceed and false to block. Sent items that are not replies pass at
        /// once, as do signed-in sessions. With AnonymousSend set to SendPlainIfNotSignedIn,
        /// protection is disabled for the item and no dialog is shown. Otherwise the sign-in dialog
        /// decides: LoggedIn passes, and DisabledForItem passes with protection turned off. Cancel
        /// blocks only when AnonymousSend is Cancel; Register always blocks. Example: with
        /// SendPlainOnCancel, a cancelled dialog returns true.
        /// </summary>
        protected bool CheckSignedIntoSwitch(ISdxItemWrapper wrapper)
        {
            if (wrapper.IsSent && !wrapper.IsReply)
                return true;

            if (Session.SessionStatus().IsSignedIn)
                return true;

            var anonBehavoir = Registry.AnonymousSend;
            if (anonBehavoir == AnonymousSend.SendPlainIfNotSignedIn)
            {
                wrapper.SwitchDisabledForItem = true;
                return true;
            }

            var result = TaskDialogs.SignInUser(anonBehavoir == AnonymousSend.SendPlainOnCancel, Session, ServiceLocator.GetInstance<ISsoFactory>());
            // The default classification is refreshed after the dialog, whatever the user chose.
            wrapper.RefreshDefaultSecurityClassificationId();
            switch (result)
            {
                case SignInUserResult.LoggedIn:
                    return true;

                case SignInUserResult.DisabledForItem:
                    wrapper.SwitchDisabledForItem = true;
                    return true;
            }
            if ((result == SignInUserResult.Cancel && anonBehavoir == AnonymousSend.Cancel) ||
                (result == SignInUserResult.Register))
            {
                // Only a wrapper opened in an inspector has its opening cancelled; inline
                // responses are left as they are.
                if (!wrapper.IsInlineRepsonse)
                    CancelWrapperOpening(wrapper);
                return false;
            }
            return true;
        }

        /// <summary>
        /// After this call, every later Opening event on the wrapper is cancelled. The lambda has
        /// no stored reference, so it cannot be unsubscribed and stays attached for the wrapper's
        /// lifetime.
        /// </summary>
        private void CancelWrapperOpening(ISdxItemWrapper wrapper)
        {
            wrapper.Opening -= OnItemOpening;
            wrapper.Opening += (sdxItemWrapper, args) => { args.Cancel = true; };
        }

        /// <summary>
        /// Three-state result: null means send without protection (disabled for the item), false
        /// means block, and true means proceed. A sender-mismatch warning returns the user's choice
        /// from the dialog.
        /// </summary>
        protected bool? CheckTrayRunningSignedInAndSwitchIdMatch(ISdxItemWrapper wrapper)
        {
            //if disable for item 
            if (wrapper.SwitchDisabledForItem)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.SdxWrapperItemDisabled);
                return null;
            }

            // The sender address is read once, before sign-in, and used by both the strict check
            // and the warning.
            var from = GetSenderEmailAddress(wrapper);

            //Is Logged into Switch?
            if (!Session.SessionStatus().IsSignedIn)
            {
                var anonBehavoir = Registry.AnonymousSend;
                if (anonBehavoir == AnonymousSend.SendPlainIfNotSignedIn)
                {
                    wrapper.SwitchDisabledForItem = true;
                    return null;
                }

                var result = TaskDialogs.SignInUser(anonBehavoir == AnonymousSend.SendPlainOnCancel, Session, ServiceLocator.GetInstance<ISsoFactory>());
                if (result != SignInUserResult.LoggedIn)
                {
                    if (result == SignInUserResult.DisabledForItem)
                    {
                        wrapper.SwitchDisabledForItem = true;
                        return null;
                    }
                    return false;
                }
            }

            //see if SWITCH_ID and Sender matches
            string userAddress = ((UserRegistrationInfo)Session.Policies().GetUserAccountInfo()).UserPrincipalName;
            if (Registry.SwitchIdCheck)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.PerformingSwitchIdCheck2, from, userAddress);
                if ((from == null || !from.Trim().Equals(userAddress.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    // The message shows the sender in lower case, or the literal "a valid user"
                    // when the sender is null or empty.
                    _dialogMessageCoordinator.ShowError(FileReaderCache.ObrabexFileReader["SwitchIdMismatchTile"], string.Format(FileReaderCache.ObrabexFileReader["SwitchIdMismatch"], !from.IsNullOrEmpty() ? from.ToLower() : "a valid user", userAddress));
                    return false;
                }
                Globals.SwitchAddin.Trace(AddinEventIds.SwitchIdCheckPassed);
            }
            else
            {
                Globals.SwitchAddin.Trace(AddinEventIds.SwitchIdCheckDisabled);
                if (Registry.SwitchWarnSenderAddress)
                {
                    if ((from == null || !from.Trim().Equals(userAddress.Trim(), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return _dialogMessageCoordinator.ShowWarning(FileReaderCache.ObrabexFileReader["SwitchIdMismatchTile"],
                            string.Format(FileReaderCache.ObrabexFileReader["SwitchIdMismatchWarn"], !from.IsNullOrEmpty() ? from.ToLower() : "a valid user"));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the mail in up to three tiers. First it moves the mail to Deleted Items, marks
        /// it read, sets a marker subject, saves it and deletes it again from there. If that
        /// throws, it tags the original with a user property, deletes it, then deletes the first
        /// Deleted Items mail carrying that tag. If both fail, it soft-deletes. Non-mail items only
        /// lose their wrapper.
        /// </summary>
        public void HardDelete(ISdxItemWrapper wrapper)
        {
            var hardDeleted = false;
            var mailItem = wrapper.Item as MailItem;
            if (mailItem != null)
            {
                var deletedItems = (Folder)((_NameSpace)((_Application)Globals.SwitchAddin.Application).Session).GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
                if (deletedItems != null)
                {
                    try
                    {
                        var movedMail = ((_MailItem)mailItem).Move(deletedItems) as MailItem;
                        if (movedMail != null)
                        {
                            movedMail.UnRead = false;
                            movedMail.Subject = "::switchdelete::";
                            movedMail.Save();
                            movedMail.Delete();
                            hardDeleted = true;
                            Marshal.ReleaseComObject(movedMail);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Failed to Delete Phase 1 item: " + ExceptionDumper.Dump(ex));
                        try
                        {
                            // backup plan just incase - really hacky but should work!
                            mailItem.UnRead = false;
                            SwitchItemProperties.Add(mailItem.ItemProperties, "switchdelete", true);
                            mailItem.Save();
                            mailItem.Delete();
                            hardDeleted = true;

                            // Outlook item collections are 1-based. The scan stops at the first
                            // mail carrying the marker property.
                            for (int i = 1; i <= deletedItems.Items.Count; i++)
                            {
                                var item = deletedItems.Items[i] as MailItem;
                                if (item != null)
                                {
                                    if (SwitchItemProperties.Get(item.ItemProperties, "switchdelete") != null)
                                    {
                                        item.Delete();
                                        Marshal.ReleaseComObject(item);
                                        break;
                                    }

                                    Marshal.ReleaseComObject(item);
                                }
                            }
                        }
                        catch (Exception eex)
                        {
                            Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Failed to Delete Phase 2 item: " + ExceptionDumper.Dump(eex));
                        }
                    }

                    // Releases the folder reference after either tier, whether it succeeded or
                    // failed.
                    Marshal.ReleaseComObject(deletedItems);
                }

                if (!hardDeleted)
                {
                    try
                    {
                        mailItem.UnRead = false;
                        mailItem.Delete();
                    }
                    catch (Exception ex)
                    {
                        Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Failed to Soft Delete item: " + ExceptionDumper.Dump(ex));
                        // If even the soft delete fails, the item is closed without saving. The
                        // early return skips DisposeItemWrapper, so this wrapper stays registered.
                        mailItem.Close(OlInspectorClose.olDiscard);
                        return;
                    }
                }
            }
            DisposeItemWrapper(wrapper.Id);
            ItemWrappers.Remove(wrapper);
        }

        /// <summary>
        /// Returns false to block sending. Backing-file attachments need a signed-in session and
        /// cannot be sent from an inline response. Missing backing files prompt the user to drop
        /// them or cancel. Finally, the unsafe-extension confirmation appears only when unsafe
        /// attachments exist and every one of them is a backing file. Example: an unsafe backing
        /// file plus a safe regular file shows the confirmation, while an unsafe regular attachment
        /// skips it and returns true.
        /// </summary>
        protected bool CheckLargeFileTransferBackingFiles(ISdxItemWrapper wrapper)
        {
            if (wrapper.AttachmentsViewModel.Attachments.Any(a => a.IsBackingFile()))
            {
                if (!Session.SessionStatus().IsSignedIn)
                {
                    _dialogMessageCoordinator.ShowError(FileReaderCache.ObrabexFileReader["LargeFileTransferSignedOutTitle"],
                        FileReaderCache.ObrabexFileReader["LargeFileTransferSignedOutMessage"]);
                    return false;
                }
                        
                if (wrapper.IsInlineRepsonse)
                {
                    _dialogMessageCoordinator.ShowError(FileReaderCache.ObrabexFileReader["LargeFileTransferInlineResponseTitle"],
                        FileReaderCache.ObrabexFileReader["LargeFileTransferInlineResponseMessage"]);
                    return false;
                }
            }
            // Missing files are the backing-file attachments whose Exists is false.
            var missingFilesLFT = wrapper.AttachmentsViewModel.Attachments.Where(a => a.IsBackingFile()).ToArray().Where(a => !a.Exists).ToArray();
            if (missingFilesLFT.Any())
            {
                // Builds the list of original file locations, each followed by CRLF: two files
                // "C:\a" and "C:\b" give "C:\a\r\nC:\b\r\n". Accepting the warning removes those
                // attachments and continues the checks.
                if (_dialogMessageCoordinator.ShowWarning(FileReaderCache.ObrabexFileReader["LargeFileMissingTitle"],FileReaderCache.ObrabexFileReader.ReplaceWithParameters(
                        "LargeFileMissingMessage", missingFilesLFT.Select(x => x.GetOriginalFileLocation()).ToArray().Aggregate(string.Empty, (current, m) => current + m + "\r\n"))))
                {
                    foreach (var attachmentWrapper in missingFilesLFT)
                        attachmentWrapper.Remove();
                }
                else
                {
                    return false;
                }
            }

            try
            {
                // Check for dangerous (unsafe) extensions
                if (!wrapper.AttachmentsViewModel.Attachments.Any(x => !x.IsBackingFile() && !UnsafeAttachments.IsSafeForSending(x.DisplayName)))
                {
                    if (
                        wrapper.AttachmentsViewModel.Attachments.Any(
                            x => !UnsafeAttachments.IsSafeForSending(x.DisplayName)))
                        return _dialogMessageCoordinator.ShowConfirmation(
                            FileReaderCache.ObrabexFileReader["UnsafeAttachmentSecurityWarningTitle"],
                            FileReaderCache.ObrabexFileReader["UnsafeAttachmentSecurityWarningMessage"],
                            FileReaderCache.ObrabexFileReader["DialogButtonSend"]);
                }
            }
            catch
            {
                // unable to check attachments due to bad wrappers.
            }
            return true;
        }

        /// <summary>
        /// Uses the SMTP address of the account the wrapper sends from. Errors in the fallback
        /// lookup are swallowed, so the result may still be null or empty.
        /// </summary>
        protected static string GetSenderEmailAddress(ISdxItemWrapper wrapper)
        {
            string from = ((_Account)wrapper.SendUsingAccount)?.SmtpAddress;
            try
            {
                //If smtp address is empty try to get email from SIP address
                if (from.IsNullOrEmpty())
                {
                    from = AddressBook.GetSessionUserAddress();
                }
            }
            catch { }
            return from;
        }

        /// <summary>
        /// True when the parent has a decrypted message, or has an encrypted message but no
        /// protected attachment. An encrypted parent that has the attachment gives false.
        /// </summary>
        private static bool ShouldSetEncryptionLabel(ISdxItemWrapper parent)
        {
            return parent.DecryptedSwitchMessage != null || (parent.EncryptedSwitchMessage != null && !parent.HasSwitchAttachment);
        }

        /// <summary>
        /// Same rule as the wrapper overload, but reads the decrypted and encrypted markers from
        /// the mail item's properties.
        /// </summary>
        private static bool ShouldSetEncryptionLabel(MailItem parent)
        {
            return parent?.ItemProperties.GetSwitchDecrypted() != null ||  (parent.ItemProperties.GetSwitchEncrypted() != null && !parent.HasSwitchAttachment());
        }

        /// <summary>
        /// Disposes every wrapper in all three lists before clearing them. The Dispose helpers do
        /// not remove entries, so the foreach loops never modify the list they are iterating.
        /// </summary>
        public void ReleaseAllWrappers()
        {
            foreach (var wrapper in ItemWrappers)
            {
                DisposeItemWrapper(wrapper.Id);
            }

            foreach (var inspectorWrapper in InspectorWrappers)
            {
                DisposeInspectorWrapper(inspectorWrapper);
            }

            foreach (var explorerWrapper in ExplorerWrappers)
            {
                DisposeExplorerWrapper(explorerWrapper);
            }

            ItemWrappers.Clear();
            InspectorWrappers.Clear();
            ExplorerWrappers.Clear();
        }

        /// <summary>
        /// Overridable. It deletes the directory only when the flag is true and does nothing
        /// otherwise.
        /// </summary>
        protected virtual void DeleteTemporyFiles(bool delete, string pathToDelete)
        {
            if (delete)
            {
                Utilities.DeleteDirectory(pathToDelete);
            }
        }

        /// <summary>
        /// Does nothing when the confirm-send policy is off. Otherwise it expands recipients within
        /// the user's timeout and splits the whitelist on semicolons, so "a.com;b.com" gives two
        /// entries. It tests each flattened recipient's SMTP address with IsWhitelisted. If any
        /// recipient fails, the prompt lists those recipients, the attachments flagged for the
        /// dialog and the subject; declining sets Cancel.
        /// </summary>
        private void ShouldConfirmSend(ISdxItemWrapper item, SendResult sendResult)
        {
            if (!_policyProvider.GetConfirmSendPolicy().ConfirmSend)
            {
                return;
            }

            var inspectorCancelEventArgs = new CancelEventArgs();
            var rec = new RecipientExpander();
            var result = rec.Expand(item, SdxUserSettings.GetExpansionTimeout(), false);
            var whiteList = _policyProvider.GetConfirmSendPolicy().SendDomainWhiteList?.Split(';');
            var recipients = result.Recipients.Flatten().ToList();
            if (recipients.Any(x => !Dialogs.Extensions.IsWhitelisted(whiteList, x?.Smtp)))
            {
                var confirm = recipients.Where(x => !Dialogs.Extensions.IsWhitelisted(whiteList, x.Smtp)).Select(x => new Confirm { Recipients = x.ToString() }).ToList();
                // A null attachments view model or collection throws an InvalidOperationException
                // here instead of showing the prompt.
                confirm.AddRange(item.AttachmentsViewModel?.Attachments?.Where(x => x.ShowInConfirmSendDialog).Select(x => new Confirm { Attachments = x.DisplayName }).ToList()
                    ?? throw new InvalidOperationException());
                confirm.Add(new Confirm { Subject = item.Subject });

                // This coordinator comes from CommonServiceLocator's Current locator, not from the
                // static ServiceLocator property the constructor uses.
                var messenger = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogMessageCoordinator>();
                sendResult.Cancel = !messenger.ShowSendValidationPrompt(confirm, _policyProvider.GetConfirmSendPolicy().ConfirmSendMessage);
            }
        }
    }
}
