/*
 * Replaces the Outlook reading pane with a WPF preview for protected mail when protection is
 * enabled, and otherwise hands control back to Outlook's standard pane. Selection changes drive
 * Decrypt, which builds a preview model for the single selected mail item and feeds it to a shared
 * view model. The view model's State changes flow back through ShouldDisplay, which picks between
 * ShowForm and ShowReadingPane. Events raised by the view model route reply, forward, save,
 * download, cancel and permanent-decrypt requests to handlers here, which reach the Outlook item
 * through COM wrappers. The fields _prevId and _showing carry state between these calls, and the
 * pane also joins the Win32 clipboard viewer chain and runs a 30 ms cursor timer when the view
 * model asks for it.
 */
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Models;
namespace Obrabex.Sdx.Office.Outlook.Views
{
    using AddinExpress.OL;
    using CommonServiceLocator;
    using Obrabex.ControlLibraries.DynamicTextControl;
    using Obrabex.ControlLibraries.SecureMail;
    using Obrabex.ControlLibraries.SecureMail.Controls;
    using Obrabex.ControlLibraries.SecureMail.ViewModels;
    using Obrabex.ControlLibraries.UserDialogs.Mediator;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
    using Obrabex.Libraries.Configuration;
    using Obrabex.Libraries.Configuration.PolicySettings;
    using Obrabex.Libraries.DemProcessor.Extensions;
    using Obrabex.libraries.OutlookDeveloperFramework.Com;
    using Obrabex.Sdx.Container;
    using Obrabex.Sdx.Office.Outlook.Analytic.Context;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
    using Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft;
    using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
    using Obrabex.Sdx.PackageProcessor;
    using Obrabex.Sdx.Server.Utilities;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using MediatR;
    using Microsoft.Office.Interop.Outlook;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using System.Windows.Threading;
    using Attachment = Microsoft.Office.Interop.Outlook.Attachment;
    using ContainerReader = Obrabex.Sdx.PackageProcessor.ContainerReader;
    using Explorer = Microsoft.Office.Interop.Outlook.Explorer;
    using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
    using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
    using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;
    using Point = System.Drawing.Point;
    using Selection = Microsoft.Office.Interop.Outlook.Selection;

    internal partial class SdxPreviewPane : ADXOlForm
    {
        /// <summary>
        /// Registers a window in the Win32 clipboard viewer chain and returns the handle of the
        /// viewer that was previously first, which this pane must forward clipboard messages to.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        /// <summary>
        /// Used to pass clipboard chain messages on to the next viewer, so that other viewers in
        /// the chain keep receiving them.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Next window in the clipboard viewer chain, as returned by SetClipboardViewer or replaced
        /// by WM_CHANGECBCHAIN; IntPtr.Zero means there is no one to forward to.
        /// </summary>
        private IntPtr _nextClipboardViewer;

        /// <summary>
        /// Set from outside before the pane is built. The constructor and ShouldDecrypt guard it
        /// with null checks and treat a missing locator as protection enabled, but the other
        /// members call it directly.
        /// </summary>
        public static IServiceLocator ServiceLocator { get; set; }

        protected override bool EnableHeader => false;

        /// <summary>
        /// Win32 message sent to each window in the clipboard viewer chain when the clipboard
        /// content changes; WndProc handles it.
        /// </summary>
        private const int WM_DRAWCLIPBOARD = 776;

        /// <summary>
        /// 781 is 0x030D, the Win32 WM_CHANGECBCHAIN message sent when a window leaves the
        /// clipboard viewer chain.
        /// </summary>
        private const int WM_CHANGECBCHAIN = 781;

        /// <summary>
        /// Shared view model bound to the WPF preview. It is taken from the explorer wrapper in
        /// SetViewModel and can be replaced by OutlookPreviewModel.Create through its ref argument.
        /// </summary>
        protected SdxPreviewViewModel _viewModel;
        /// <summary>
        /// Ticks every 30 ms once started by the view model, and is stopped by CleanUp or when
        /// ShouldDisplay sees State None.
        /// </summary>
        public DispatcherTimer _timer;
        /// <summary>
        /// EntryID of the item last handed to the view model. It is null after ShowReadingPane or
        /// ViewSwitch, so the next Decrypt always runs again.
        /// </summary>
        protected string _prevId;
        /// <summary>
        /// True while the pane has been asked to show. BeforeFormShow copies it into Visible, so
        /// Show alone does not make the pane visible.
        /// </summary>
        protected bool _showing;

        /// <summary>
        /// Correlation id of the most recent download batch, read by the cancel handler.
        /// </summary>
        private Guid _lftDownloadGuid;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Both controls are released and set to null by CleanUp, and Initialise rebuilds them
        /// before the next show.
        /// </summary>
        protected System.Windows.Forms.Integration.ElementHost elementHost;
        protected Obrabex.ControlLibraries.SecureMail.Controls.SwitchPreviewWpf switchPreview;

        /// <summary>
        /// Reads the protect setting once. When protection is on, the pane joins the clipboard
        /// chain and wires the ADX events that drive all previewing; when it is off, it hides and
        /// no event is wired, so the pane stays inert.
        /// </summary>
        public SdxPreviewPane()
        {
            this.InitializeComponent();
            // A missing locator or setting gives true, so protection is the default.
            bool shouldProtect = SdxPreviewPane.ServiceLocator?.GetInstance<IProtectSettings>()?.ProtectIsEnabled ?? true;

            if (shouldProtect)
            {
                _nextClipboardViewer = SetClipboardViewer(Handle);
                this.InitializeTimer();
                ADXBeforeFormShow += BeforeFormShow;
                ADXSelectionChange += SelectionChange;
                ADXViewSwitch += ViewSwitch;
            } else {
                Hide();
                ActivateStandardPane();
            }
        }

        /// <summary>Shown only when asked (ShowForm); the view model is hooked before the pane first shows.</summary>
        private void BeforeFormShow()
        {
            // Visible follows _showing rather than the show request itself.
            Visible = _showing;
            SetViewModel();
        }

        /// <summary>
        /// Only State changes matter here; other property changes from the view model are ignored.
        /// </summary>
        protected void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("State"))
            {
                this.ShouldDisplay();
            }
        }

        /// <summary>
        /// Decides from the current Outlook state whether the preview or the standard reading pane
        /// should be in front. It may run off the UI thread, so every pane switch goes through
        /// InvokeIfRequired.
        /// </summary>
        protected virtual void ShouldDisplay()
        {
            // Before the handle exists, InvokeIfRequired cannot marshal to the UI thread, so
            // nothing is changed yet.
            if (!this.IsHandleCreated)
            {
                return;
            }

            // With nothing to preview, the cursor timer is stopped as well, so ShouldShowMessage
            // is no longer updated.
            if (_viewModel.State == PreviewState.None)
            {
                this.InvokeIfRequired(this.ShowReadingPane);
                _timer?.Stop();
                return;
            }

            using (ComObjectWrapper<Explorer> explorer = Globals.SwitchAddin.Application.ActiveExplorer().WithComCleanup())
            {
                if (explorer.Resource != null)
                {
                    using (ComObjectWrapper<Selection> selection = explorer.Resource.Selection.WithComCleanup())
                    {
                        // With zero or several items selected, the current pane is left as it is.
                        if (selection.Resource.Count != 1)
                        {
                            return;
                        }

                        using (ComObjectWrapper<MailItem> mailItem = (selection.Resource[1] as MailItem).WithComCleanup())
                        {
                            // An inline reply or forward in the explorer takes precedence, so the
                            // standard pane is shown even when the item matches.
                            if (OutlookFeatures.SupportsInlineRepsonse() && explorer.Resource.ActiveInlineResponse != null)
                            {
                                this.InvokeIfRequired(this.ShowReadingPane);
                                return;
                            }

                            // The preview is shown only when the selected item is the one the view
                            // model holds. For example, after the user moves to another message
                            // before loading ends, the EntryIDs differ and the reading pane is
                            // restored.
                            if ((mailItem?.Resource?.EntryID == this._viewModel.EntryId) &&
                                (this._viewModel.State != PreviewState.None))
                            {
                                this.InvokeIfRequired(this.ShowForm);
                            }
                            else
                            {
                                this.InvokeIfRequired(this.ShowReadingPane);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read again on each Decrypt, so a change to the setting takes effect at the next
        /// selection.
        /// </summary>
        private bool ShouldDecrypt()
        {
            return ServiceLocator?.GetInstance<IProtectSettings>()?.ProtectIsEnabled ?? true;
        }

        /// <summary>
        /// Clearing _prevId makes the next Decrypt reprocess the item even if it is the same one
        /// that was shown before the view switch.
        /// </summary>
        protected void ViewSwitch()
        {
            this._prevId = null;
            this.Activate();
        }

        protected void SelectionChange()
        {
            this.Decrypt();
        }

        /// <summary>
        /// Runs on every selection change and on view model requests. It falls back to the standard
        /// reading pane unless exactly one unsent mail item with an EntryID is selected. It then
        /// clears the old preview, builds a preview model and awaits the view model's update. A
        /// COMException at any step is traced and also leads to the reading pane.
        /// </summary>
        protected virtual async void Decrypt()
        {
            if (_viewModel == null)
            {
                // The view model is picked up lazily here when the event fires before
                // BeforeFormShow has hooked it.
                this.SetViewModel();
            }

            if (!ShouldDecrypt() || _viewModel == null)
            {
                this.ShowReadingPane();
                return;
            }

            try
            {
                if (ExplorerObj != null)
                {
                    using (ComObjectWrapper<Selection> selection = (ExplorerObj as Explorer).Selection.WithComCleanup())
                    {
                        if (selection.Resource?.Count != 1)
                        {
                            this.ShowReadingPane();
                            return;
                        }

                        var selected = selection.Resource[1];
                        try
                        {
                            // Submitted is read by late binding because the selection can hold any
                            // Outlook item type. An item whose Submitted is true goes to the
                            // reading pane. Items without the property throw and are ignored here,
                            // so the checks below still run.
                            if (selected.GetType().InvokeMember("Submitted", BindingFlags.GetProperty, null, selected, null) is bool value && value)
                            {
                                this.ShowReadingPane();
                                return;
                            }
                        }
                        catch (System.Exception)
                        {
                        }

                        if (!(selected is MailItem selectedMailitem))
                        {
                            // A non-mail item does not switch panes directly. Setting State to
                            // None lets ShouldDisplay restore the reading pane through the
                            // PropertyChanged handler.
                            _viewModel.State = PreviewState.None;
                            return;
                        }

                        // An item with no EntryID, such as one not yet saved, cannot be matched by
                        // ShouldDisplay, so it is never previewed.
                        if (selectedMailitem.EntryID == null)
                        {
                            this.ShowReadingPane();
                            return;
                        }

                        // No need to re-decrypt if it has already decrypted to show the correct view.
                        if (selectedMailitem.EntryID == this._prevId && this._viewModel.State != PreviewState.PermanentDecrypted)
                        {
                            return;
                        }

                        // CleanUp must come before the new model is built. It clears the view
                        // model and disposes the hosted control, which ShowForm later rebuilds
                        // through Initialise.
                        this.CleanUp();
                        this._prevId = selectedMailitem.EntryID;

                        var model = OutlookPreviewModel.Create(selectedMailitem, ref _viewModel);
                        await _viewModel.Update(model);

                        if (_viewModel.CanPermanentDecrypt)
                        {
                            // Automatic permanent decryption is attempted only after the update
                            // has finished, because it reads OpenPackageResult from the updated
                            // view model.
                            this.TryAutomaticPermanentDecrypt(model);
                        }
                    }
                }
                else
                {
                    this.ShowReadingPane();
                }
            }
            catch (COMException e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.PreviewingFailed, e);
                this.ShowReadingPane();
            }
        }

        /// <summary>
        /// Runs only when the read settings ask for permanent decryption. The work is done
        /// synchronously on the WPF UI dispatcher and needs an opened package. ThrowOnCancel stops
        /// it with OperationCanceledException when the model was cancelled, and that exception is
        /// traced here rather than thrown further.
        /// </summary>
        protected void TryAutomaticPermanentDecrypt(OutlookPreviewModel model)
        {
            try
            {
                if (ServiceLocator.GetInstance<IEmailReadSettings>().IsPermanentDecrypt() && model != null)
                {
                    DispatcherHelper.UIDispatcher.Invoke((System.Action)(() =>
                    {
                        var result = _viewModel.OpenPackageResult;
                        if (result != null)
                        {
                            model.ThrowOnCancel();
                            Globals.SwitchAddin.Trace(AddinEventIds.PermanentDecryptionRunning, ServiceLocator.GetInstance<IEmailReadSettings>().KeepEncrypted.Value);
                            // Each run extracts into a temporary folder named after a fresh Guid,
                            // so two runs never share a folder.
                            Timed.Trace(
                                () => this.PermanentDecrypt(
                                    new OnDecryptEventArgs(
                                        result.Reader as ContainerReader,
                                        Utilities.GetTemporaryFolder(Guid.NewGuid())
                                    )),
                                    AddinEventIds.PermanentDecryptionComplete);
                        }
                    }));
                }
            }
            catch (OperationCanceledException e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.PermanentDecryptionFailed, e.Message);
            }
        }

        /// <summary>
        /// Clearing _prevId ensures that selecting the same item again runs the full Decrypt
        /// instead of being skipped.
        /// </summary>
        public void ShowReadingPane()
        {
            this._prevId = null;
            if (this.Visible || this._showing)
            {
                this.HideForm();
            }

            if (this.Active)
            {
                // The standard pane is activated only when this pane is active, so a pane that is
                // already in the background is left alone.
                this.ActivateStandardPane();
            }
        }

        /// <summary>
        /// Initialise must run first, because CleanUp may have disposed the hosted control.
        /// _showing is set before Show so that BeforeFormShow, which copies it into Visible, lets
        /// the pane appear.
        /// </summary>
        public virtual void ShowForm()
        {
            this.Initialise();
            if (!this.Visible || !this._showing)
            {
                this._showing = true;
                this.Show();
            }

            if (!this.Active)
            {
                this.Activate();
            }
        }

        public virtual void HideForm()
        {
            if (this._showing || this.Visible)
            {
                this._showing = false;
                this.Hide();
            }
        }

        /// <summary>
        /// Every hide path, including the constructor's direct Hide call, clears _showing, so a
        /// later BeforeFormShow keeps the pane hidden.
        /// </summary>
        public override void Hide()
        {
            this._showing = false;
            base.Hide();
        }

        /// <summary>
        /// Hooks the explorer wrapper's view model only once, because the null check guards it.
        /// Each event handler is therefore subscribed a single time. If there is no wrapper or no
        /// view model, _viewModel stays null, and Decrypt then shows the reading pane.
        /// </summary>
        protected virtual void SetViewModel()
        {
            if (_viewModel == null)
            {
                var wrapper = Globals.SwitchAddin.OperationalMode?.GetWrapperForExplorer(ExplorerObj);
                this._viewModel = wrapper?.PreviewViewModel;
                if (_viewModel != null)
                {
                    _viewModel.AnalyticsCallback = new AnalyticsCallback(wrapper);
                    _viewModel.PropertyChanged += this.ViewModelPropertyChanged;
                    _viewModel.OnReply += ViewModelOnReply;
                    _viewModel.OnForward += ViewModelOnForward;
                    _viewModel.OnSaveAttachment += ViewModelOnSaveAttachment;
                    _viewModel.OnDownloadAttachment += ViewModelOnDownloadAttachment;
                    _viewModel.OnCancelDownloadAttachment += ViewModelOnCancelDownloadAttachment;
                    _viewModel.OnDecrypt += ViewModelOnDecrypt;
                    _viewModel.OnPermanentDecrypt += ViewModelOnPermanentDecrypt;
                    _viewModel.StartSecureAccessTimer += ViewModelStartSecureAccessTimer;
                    if (switchPreview != null)
                    {
                        // The designer-created preview may already exist, so it is bound here.
                        // Initialise binds any later replacement itself.
                        this.switchPreview.DataContext = _viewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Manual permanent decryption requested from the preview asks the user first. Declining
        /// only reports the cancellation to analytics; accepting runs PermanentDecrypt with timing.
        /// </summary>
        protected void ViewModelOnPermanentDecrypt(OnDecryptEventArgs args)
        {
            bool decrypt = ServiceLocator.GetInstance<IDialogMessageCoordinator>().ShowConfirmation(
                FileReaderCache.ObrabexFileReader["PermanentDecryptTitle"],
                FileReaderCache.ObrabexFileReader["PermanentDecryptMessage"],
                FileReaderCache.ObrabexFileReader["PermanentDecryptButton"]);

            if (decrypt)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.PermanentDecryptionRunning, ServiceLocator.GetInstance<IEmailReadSettings>().KeepEncrypted.Value);
                Timed.Trace(() => this.PermanentDecrypt(args), AddinEventIds.PermanentDecryptionComplete);
            }
            else
            {
                _viewModel.AnalyticsCallback.PermanentDecryptCancelled();
            }
        }


        /// <summary>
        /// Decrypts the item in an open inspector and the single selected item in the explorer,
        /// whichever are present. Each run sets State to PermanentDecrypting and then to None. If
        /// the view model raises PropertyChanged for State, ShouldDisplay then returns to the
        /// reading pane.
        /// </summary>
        protected async void PermanentDecrypt(OnDecryptEventArgs args)
        {
            _viewModel.AnalyticsCallback.PermanentDecryptAccepted();
            var permanentDecryptionService = ServiceLocator.GetInstance<IPermanentDecryptionService>();
            if (this.InspectorObj != null)
            {
                using (ComObjectWrapper<MailItem> item = ((this.InspectorObj as Inspector).CurrentItem as MailItem).WithComCleanup())
                {
                    if (item != null)
                    {
                        _viewModel.State = PreviewState.PermanentDecrypting;
                        await permanentDecryptionService.PermanentDecryptMailItem(item.Resource, args.ContainerReader, args.TemporaryPath, _viewModel);
                        _viewModel.State = PreviewState.None;
                    } 
                }
            }

            if (this.ExplorerObj != null)
            {
                var explorer = this.ExplorerObj as Explorer;
                using (ComObjectWrapper<Selection> selection = explorer.Selection.WithComCleanup())
                {
                    // Only a single selected mail item is decrypted; any other selection is left
                    // untouched.
                    if (selection.Resource.Count == 1)
                    {
                        using (ComObjectWrapper<MailItem> item = (selection.Resource[1] as MailItem).WithComCleanup())
                        {
                            if (item != null)
                            {
                                _viewModel.State = PreviewState.PermanentDecrypting;
                                await permanentDecryptionService.PermanentDecryptMailItem(item.Resource, args.ContainerReader, args.TemporaryPath, _viewModel);
                                _viewModel.State = PreviewState.None;
                            }
                        }
                    }
                }
            }
        }   

        /// <summary>
        /// Lets the view model ask for the current selection to be processed again. The _prevId
        /// check in Decrypt still skips an unchanged item unless it is in the PermanentDecrypted
        /// state.
        /// </summary>
        internal void ViewModelOnDecrypt(EventArgs obj)
        {
            this.Decrypt();
        }

        /// <summary>
        /// Builds the Outlook reply from decrypted content. The item's body is swapped for the
        /// decrypted message, Reply or ReplyAll is called, and the encrypted body is then put back.
        /// Events on the new reply's wrapper are suppressed while it is set up.
        /// </summary>
        protected void ViewModelOnReply(OnReplyEventArgs args)
        {
            MailItem mailItem;
            using (ComObjectWrapper<NameSpace> ns = Globals.SwitchAddin.Application.GetNamespace("MAPI").WithComCleanup())
            {
                // The EntryId is trimmed before lookup; the item is fetched fresh from MAPI rather
                // than taken from the selection.
                mailItem = ns.Resource.GetItemFromID(args.EntryId.Trim()) as MailItem;
            }

            if (mailItem == null)
            {
                return;
            }

            // Kept so the encrypted body can be restored both after the reply is created and in
            // the finally block.
            var body = mailItem.HTMLBody;

            try
            {
                this.PrepareMessageForReplyOrForward(mailItem, args);
                var replyItem = args.All ? mailItem.ReplyAll() : mailItem.Reply();

                replyItem.Display();
                var wrapper = Globals.SwitchAddin.OperationalMode.GetWrapperForItem(replyItem).As<ISdxItemWrapper>();
                wrapper.ShouldSuppressEvents = true;
                mailItem.HTMLBody = body;
                wrapper.SetReply(true);
                Globals.SwitchAddin.InvalidateRibbon();

                // The new inspector is activated from a pool thread after a 100 ms pause,
                // marshalled back to the UI, so it comes to the front after Display has returned.
                // The reply's COM reference is released only after that.
                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    System.Threading.Thread.Sleep(100);
                    this.InvokeIfRequired(() =>
                    {
                        using (ComObjectWrapper <Inspector> inspector = replyItem.GetInspector.WithComCleanup())
                        {
                            if (inspector != null)
                            {
                                inspector.Resource.Activate();
                            }
                        }

                        Globals.SwitchAddin.InvalidateRibbon();
                    });
                    replyItem?.ReleaseComObject();
                });
                wrapper.ShouldSuppressEvents = false;
            }
            catch (System.Exception e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.SecureReplySwitchMessageError2, e.Message, e.StackTrace);
            }
            finally
            {
                // The original is closed with discard, retried up to 3 times 500 ms apart, and
                // then saved. The encrypted body is put back before the save, so the saved item
                // keeps its encrypted content.
                Retry.Do(() =>
                {
                    mailItem.Close(OlInspectorClose.olDiscard);
                }, TimeSpan.FromMilliseconds(500), 3);

                mailItem.HTMLBody = body;
                mailItem.Save();
                mailItem.ReleaseComObject();
            }
        }

        /// <summary>
        /// Works like reply, but also strips the encrypted package attachments from the forward. It
        /// adds the decrypted files passed in args and then deletes those files from disk.
        /// </summary>
        protected void ViewModelOnForward(OnForwardEventArgs args)
        {
            MailItem mailItem;
            using (ComObjectWrapper<NameSpace> ns = Globals.SwitchAddin.Application.GetNamespace("MAPI").WithComCleanup())
            {
                mailItem = ns.Resource.GetItemFromID(args.EntryId.Trim()) as MailItem;
            }

            if (mailItem == null)
            {
                return;
            }

            var body = mailItem.HTMLBody;

            try
            {
                this.PrepareMessageForReplyOrForward(mailItem, args);
                var forwardItem = mailItem.Forward();
                mailItem.HTMLBody = body;

                using (ComObjectWrapper<Attachments> attachments = forwardItem.Attachments.WithComCleanup())
                {
                    for (int i = 1; i <= attachments.Resource.Count; i++)
                    {
                        var attachment = attachments.Resource[i];
                        // Attachments ending in .switch are removed from the forward,
                        // case-insensitively; the decrypted files are added below.
                        if (attachment.FileName.EndsWith(".switch", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Remove(i) shifts the later attachments down by one, so i is stepped
                            // back to check the new item at the same index. For example, with
                            // attachments a.switch and b.pdf, a.switch is removed at 1, i returns
                            // to 1, and b.pdf is examined next.
                            attachments.Resource.Remove(i);
                            attachment.ReleaseComObject();
                            i
                            --;
                        }
                    }
                }

                forwardItem.Display();

                var wrapper = Globals.SwitchAddin.OperationalMode.GetWrapperForItem(forwardItem).As<ISdxItemWrapper>();
                wrapper.ShouldSuppressEvents = true;
                wrapper.SetForward(true);

                foreach (string attachmentpath in args.Attachments.EmptyIfNull())
                {
                    wrapper.AttachmentsViewModel.AddNormalAttachment(attachmentpath, null);
                }

                // The files are deleted only after every path has been passed to
                // AddNormalAttachment.
                foreach (string attachmentpath in args.Attachments.EmptyIfNull())
                {
                    File.Delete(attachmentpath);
                }

                Globals.SwitchAddin.InvalidateRibbon();

                System.Threading.ThreadPool.QueueUserWorkItem(o =>
                {
                    System.Threading.Thread.Sleep(100);
                    this.InvokeIfRequired(() =>
                    {
                        using (ComObjectWrapper<Inspector> inspector = forwardItem.GetInspector.WithComCleanup())
                        {
                            if (inspector != null)
                            {
                                inspector.Resource.Activate();
                            }
                        }

                        Globals.SwitchAddin.InvalidateRibbon();
                    });
                    forwardItem?.ReleaseComObject();
                });
                wrapper.ShouldSuppressEvents = false;
            }
            catch (System.Exception e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.SecureForwardSwitchMessageError2, e.Message, e.StackTrace);
            }
            finally
            {
                // Same close, retry and save sequence as reply. The body was restored
                // right after Forward.
                Retry.Do(() =>
                {
                    mailItem.Close(OlInspectorClose.olDiscard);
                }, TimeSpan.FromMilliseconds(500), 3);

                mailItem.HTMLBody = body;
                mailItem.Save();
                mailItem.ReleaseComObject();
            }
        }

        /// <summary>
        /// Adds each inline attachment to the original item by value at position 0 and sets its
        /// MAPI content-id property to the attachment's ContentId, so the HTML can reference it.
        /// Each temporary file is then deleted, and last the body is replaced with the decrypted
        /// message that the reply or forward will quote.
        /// </summary>
        private void PrepareMessageForReplyOrForward(MailItem mailItem, BaseReplyForwardEventargs args)
        {
            using (ComObjectWrapper<Attachments> attachments = mailItem.Attachments.WithComCleanup())
            {
                foreach (var attachment in args.InlineAttachments.EmptyIfNull())
                {
                    // An empty name passes Type.Missing, which leaves the optional display name
                    // argument out.
                    var propertyAccessor = attachments.Resource.Add(attachment.File, OlAttachmentType.olByValue, 0, string.IsNullOrEmpty(attachment.Name) ? Type.Missing : attachment.Name).PropertyAccessor;
                    propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F", attachment.ContentId);
                    // The PropertyAccessor is released right away; the Attachment returned by Add
                    // is not kept.
                    Marshal.ReleaseComObject(propertyAccessor);
                }

                foreach (var attachment in args.InlineAttachments.EmptyIfNull())
                {
                    File.Delete(attachment.File);
                }
            }

            mailItem.HTMLBody = args.Message;
        }

        /// <summary>
        /// Called for Outlook's forward command. When a preview is loaded, Outlook's own action is
        /// cancelled and the view model raises its forward event, which ends in ViewModelOnForward.
        /// In any other state, Outlook proceeds as usual.
        /// </summary>
        public void OnForward(ref bool cancel)
        {
            cancel = false;
            if (this._viewModel?.State == PreviewState.Loaded)
            {
                cancel = true;
                this._viewModel.Forward();
            }
        }

        /// <summary>
        /// Same as OnForward, but for reply and reply-all; all is passed through to choose
        /// ReplyAll.
        /// </summary>
        public void OnReply(ref bool cancel, bool all)
        {
            cancel = false;
            if (this._viewModel?.State == PreviewState.Loaded)
            {
                cancel = true;
                this._viewModel.Reply(all);
            }
        }

        /// <summary>
        /// Saves attachments straight out of the opened package. With All, every root file except
        /// MessageBody.eml goes into a chosen folder; otherwise one node goes to a chosen file.
        /// Nothing is saved if the user declines the unsafe-attachment warning.
        /// </summary>
        protected virtual void ViewModelOnSaveAttachment(AttachmentEventArgs args)
        {
            if (this.CheckForUnsafeAttachments() == false)
            {
                return;
            }

            if (args.All)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) == DialogResult.OK)
                    {
                        var folder = dialog.SelectedPath;
                        var extractor = new NodeExtractor(_viewModel.OpenPackageResult.Reader);
                        foreach (var node in _viewModel.OpenPackageResult.Reader.RootNode.Entries.Where(x => x is IFileNode && !x.Name.Equals("MessageBody.eml")))
                        {
                            if (node is IFileNode fileNode)
                            {
                                var fullpath = GetPathInFolder(folder, fileNode.Name);
                                try
                                {
                                    if (File.Exists(fullpath))
                                    {
                                        // Declining the overwrite warning skips only this file;
                                        // the loop goes on with the rest.
                                        if (!ServiceLocator.GetInstance<IDialogMessageCoordinator>().ShowWarning(
                                            FileReaderCache.ObrabexFileReader["ViewerFormConfirmReplaceTitle"],
                                            FileReaderCache.ObrabexFileReader.ReplaceWithParameters(
                                                "ViewerFormConfirmFileReplace1", fileNode.Name)))
                                        {
                                            continue;
                                        }
                                    }

                                    extractor.ExtractNode(fileNode.NodeId, fullpath, null);
                                }
                                catch (System.Exception e)
                                {
                                    // A failed extraction shows an error naming the file and
                                    // folder and moves on to the next file.
                                    ServiceLocator.GetInstance<IDialogMessageCoordinator>().ShowError(
                                        FileReaderCache.ObrabexFileReader["ViewerFormFileSaveFailedTitle"],
                                        FileReaderCache.ObrabexFileReader.ReplaceWithParameters(
                                            "ViewerFormFileSaveFailedMessage3",
                                            fileNode.Name,
                                            folder,
                                            e.Message));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var extractor = new NodeExtractor(_viewModel.OpenPackageResult.Reader);
                var extractedNode = _viewModel
                    .OpenPackageResult
                    .Reader
                    .Find(args.NodeId);
                // For report.pdf, the filter becomes ".pdf Files|*.pdf|All Files|*.*" and the
                // suggested name is report.pdf.
                var fileDialog = new SaveFileDialog
                {
                    FileName = extractedNode.Name,
                    Filter = Path.GetExtension(extractedNode.Name) + " Files|*" +
                             Path.GetExtension(extractedNode.Name) + "|All Files|*.*",
                };
                using (fileDialog)
                {
                    if (fileDialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) == DialogResult.OK)
                    {
                        extractor.ExtractNode(args.NodeId, fileDialog.FileName, null);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a large-file download through the download coordinator. A per-package lock keyed
        /// by the root node id allows only one download at a time. Every early exit after the lock
        /// is taken releases it and resets the attachment state to None, so the preview does not
        /// stay in a pending state.
        /// </summary>
        protected virtual void ViewModelOnDownloadAttachment(DownloadAttachmentEventArgs args)
        {
            if (!Globals.SwitchAddin.DownloadLock.AcquireLock(_viewModel.OpenPackageResult.Reader.RootNode.NodeId.ToString()))
            {
                // The lock is held by another download, so this request is refused without
                // touching any state.
                _ = System.Windows.MessageBox.Show(FileReaderCache.ObrabexFileReader["WpfLftOneDownload"], FileReaderCache.ObrabexFileReader["WpfObrabexSwitch"], MessageBoxButton.OK);
                return;
            }

            if (!this.CheckForUnsafeAttachments())
            {
                Globals.SwitchAddin.DownloadLock.ReleaseLock(_viewModel.OpenPackageResult.Reader.RootNode.NodeId.ToString());
                if (args.All)
                {
                    _viewModel.SetAllAttachmentState(LftState.None);
                }
                else
                {
                    _viewModel.SetAttachmentState(args.NodeId, LftState.None);
                }
                return;
            }

            if (args.All)
            {
                this.LftDownloadAll();
                return;
            }

            var extractedNode = _viewModel
                .OpenPackageResult
                .Reader
                .Find(args.NodeId);

            if (args.SaveTemp)
            {
                string path;
                try
                {
                    // GetPathInFolder throws ArgumentException for names such as "..", so an
                    // unusable name ends the request instead of writing outside the temporary
                    // folder.
                    path = GetPathInFolder(_viewModel.TemporaryPath, extractedNode.Name);
                }
                catch (ArgumentException)
                {
                    Globals.SwitchAddin.DownloadLock.ReleaseLock(_viewModel.OpenPackageResult.Reader.RootNode.NodeId.ToString());
                    _viewModel.SetAttachmentState(args.NodeId, LftState.None);
                    return;
                }

                this.DownloadLft(args, path);
            }
            else
            {
                var fileDialog = new SaveFileDialog
                {
                    FileName = extractedNode.Name,
                    Filter = "All Files |*.*| " + Path.GetExtension(extractedNode.Name) + " Files |*" +
                             Path.GetExtension(extractedNode.Name)
                };
                using (fileDialog)
                {
                    if (fileDialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) ==
                        DialogResult.OK)
                    {
                        // The extension from the package is forced onto the chosen name. For
                        // example, picking copy.txt for report.pdf saves copy.pdf.
                        string path = Path.ChangeExtension(fileDialog.FileName, Path.GetExtension(extractedNode.Name));
                        this.DownloadLft(args, path);
                    }
                    else
                    {
                        Globals.SwitchAddin.DownloadLock.ReleaseLock(_viewModel.OpenPackageResult.Reader.RootNode.NodeId
                            .ToString());
                        _viewModel.SetAttachmentState(args.NodeId, LftState.None);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no root file entry fails UnsafeAttachments.IsSafeForSending; otherwise
        /// it returns the user's answer to the warning. Every root entry is checked, so one unsafe
        /// file prompts even when a different single file is being saved.
        /// </summary>
        protected bool CheckForUnsafeAttachments()
        {
            var dialogCoordinator = ServiceLocator.GetInstance<IDialogMessageCoordinator>();
            return _viewModel.OpenPackageResult.Reader.RootNode.Entries.Any(x => x is IFileNode && !UnsafeAttachments.IsSafeForSending(x.Name)) == false ||
                   dialogCoordinator.ShowConfirmation(FileReaderCache.ObrabexFileReader["UnsafeAttachmentSecurityWarningTitle"],
                       FileReaderCache.ObrabexFileReader["UnsafeAttachmentDownloadSecurityWarningMessage"],
                       FileReaderCache.ObrabexFileReader["UnsafeAttachmentProceedButtonLabel"]);
        }

        /// <summary>
        /// Keeps only the last path segment of name, so a name like sub\report.pdf becomes
        /// folder\report.pdf. An empty segment, ".", or ".." throws ArgumentException.
        /// </summary>
        private static string GetPathInFolder(string folder, string name)
        {
            var fileName = Path.GetFileName(name);
            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
            {
                throw new ArgumentException("Invalid file name: " + name);
            }

            return Path.Combine(folder, fileName);
        }

        private void DownloadLft(DownloadAttachmentEventArgs args, string fileName)
        {
            var downloadList = new List<LftDownloadItem> { new LftDownloadItem(args, fileName) };
            DownloadLfts(downloadList);
        }

        /// <summary>
        /// Starts a progress window on a separate STA thread, as WPF windows need. It then runs the
        /// coordinator's download on a worker task and reports each result through
        /// LftOperationFinished. The status text comes from a resource with the first file name and
        /// a line break inserted, and it must split into at least two non-empty lines, because [0]
        /// and [1] are used.
        /// </summary>
        private async void DownloadLfts(IEnumerable<LftDownloadItem> downloadItems)
        {
            var files = new List<LftDownloadInfo>();
            var lftCoordinator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILftDownloadCoordinator>();
            var emitterProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILftEmitterProvider>();
            // A new correlation id is made for each batch. Cancelling a download uses the latest one, so
            // only the most recent batch can be cancelled.
            this._lftDownloadGuid = Guid.NewGuid();

            var fileCount = FileReaderCache.ObrabexFileReader.ReplaceWithParameters("WpfLftDownloading", Path.GetFileName(downloadItems.First().Filename), Environment.NewLine);
            var splitStatus = fileCount.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // The owner handle is read on the calling thread before the emitter thread starts, so
            // the progress window can be parented to Outlook's active window.
            var ownerHwnd = new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow()).Handle;
            var emitter = new System.Threading.Thread(() => emitterProvider.Start().Emit(
                                                splitStatus[0],
                                                splitStatus[1].TrimStart(' '),
                                                Path.GetFileName(downloadItems.First().Filename),
                                                this._lftDownloadGuid,
                                                ownerHwnd));

            emitter.SetApartmentState(System.Threading.ApartmentState.STA);
            emitter.Start();

            foreach (var item in downloadItems)
            {
                files.Add(new LftDownloadInfo(_viewModel.OpenPackageResult.Reader, item.DownloadAttachmentEventArgs.NodeId, item.Filename, item.DownloadAttachmentEventArgs.Open));
            }

            (await Task.Run(() => lftCoordinator.DownloadFiles(files, this._lftDownloadGuid))).ForEach(x => LftOperationFinished(this, x));
        }

        /// <summary>
        /// The event argument is not used; the cancel message carries only the latest batch's
        /// correlation id, and listeners on the mediator receive it.
        /// </summary>
        private void ViewModelOnCancelDownloadAttachment(DownloadAttachmentEventArgs obj)
        {
            var cancelMessage = new LftCancelMessage
            {
                CorrelationId = this._lftDownloadGuid,
            };

            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediator>().Publish(cancelMessage);
        }

        /// <summary>
        /// The view model starts cursor tracking. The timer was only created when protection was
        /// on, so this is a no-op otherwise.
        /// </summary>
        protected void ViewModelStartSecureAccessTimer(EventArgs obj)
        {
            this._timer?.Start();
        }

        /// <summary>
        /// The caller already holds the download lock. Cancelling the folder dialog releases it and
        /// resets every attachment state, while a confirmed folder hands the generated list to
        /// DownloadLfts.
        /// </summary>
        private void LftDownloadAll()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) == DialogResult.OK)
                {
                    var list = new LftDownloadProvider(ServiceLocator.GetInstance<IDialogMessageCoordinator>());
                    this.DownloadLfts(list.GenerateLftDownloadList(dialog.SelectedPath, this._viewModel.OpenPackageResult.Reader));
                    return;
                }

                Globals.SwitchAddin.DownloadLock.ReleaseLock(_viewModel.OpenPackageResult.Reader.RootNode.NodeId.ToString());
                _viewModel.SetAllAttachmentState(LftState.None);
            }
        }

        /// <summary>
        /// Only Downloaded files get the internet zone marking. Every state, including failures, is
        /// passed to the view model along with the file path.
        /// </summary>
        private void LftOperationFinished(object sender, AttachmentStateEventArgs e)
        {
            switch (e.State)
            {
                case LftState.Downloaded:
                    AlternativeDataStreams.CreateInternetZone(e.FilePath);
                    break;
            }

            this._viewModel?.SetAttachmentState(e.NodeId, e.State, e.FilePath);
        }

        /// <summary>
        /// Handles the two clipboard chain messages itself and does not pass them to the base
        /// handler. All other messages go to the base handler.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_DRAWCLIPBOARD)
            {
                // While the view model reports SecureAccess, any image placed on the clipboard is
                // cleared as soon as the change is announced.
                if (_viewModel?.SecureAccess == true && System.Windows.Clipboard.ContainsImage())
                {
                    System.Windows.Clipboard.Clear();
                }

                // Forwarding after the check keeps the rest of the chain informed, whether or not
                // the clipboard was cleared.
                if (_nextClipboardViewer != IntPtr.Zero)
                {
                    SendMessage(_nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                }
            }
            else if (m.Msg == WM_CHANGECBCHAIN)
            {
                // The next viewer leaving is replaced by the one after it; any other change goes
                // on down the chain.
                if (m.WParam == _nextClipboardViewer)
                {
                    _nextClipboardViewer = m.LParam;
                }
                else if (_nextClipboardViewer != IntPtr.Zero)
                {
                    SendMessage(_nextClipboardViewer, m.Msg, m.WParam, m.LParam);
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Tears down the preview between items. The WPF control is unbound and dropped, and the
        /// ElementHost is detached and disposed after its internal SizeChanged handler is removed
        /// from the child, so the child keeps no reference to the disposed host. Initialise
        /// rebuilds both.
        /// </summary>
        protected virtual void CleanUp()
        {
            this._viewModel?.Clear();
            this._timer?.Stop();
            if (this.switchPreview != null)
            {
                this.switchPreview.DataContext = null;
                System.Windows.Data.BindingOperations.ClearAllBindings(this.switchPreview);
                this.switchPreview = null;
            }

            if (this.elementHost != null)
            {
                var child = this.elementHost.Child as System.Windows.FrameworkElement;
                if (child != null)
                {
                    // The handler is found by its private method name on ElementHost and removed
                    // through the event's remove accessor, because the host subscribed it
                    // internally.
                    var method = typeof(System.Windows.Forms.Integration.ElementHost).GetMethod("childFrameworkElement_SizeChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var eventInfo = typeof(System.Windows.FrameworkElement).GetEvent("SizeChanged");
                    var delegateType = eventInfo.EventHandlerType;
                    var del = System.Delegate.CreateDelegate(delegateType, this.elementHost, method);
                    eventInfo.GetRemoveMethod().Invoke(child, new object[] { del });
                }

                // Removing the BackgroundImage mapping before detaching the child avoids the host
                // pushing that property onto the child during teardown.
                this.elementHost.PropertyMap.Remove("BackgroundImage");
                this.elementHost.Child = null;
                this.elementHost.Parent = null;
                this.elementHost.Dispose();
                this.elementHost = null;
            }
        }

        /// <summary>
        /// Creates whichever of the preview control and host are missing and links them. It is safe
        /// to call again because each step checks for null. A new preview starts with
        /// ShouldShowMessage true and is bound to the current view model.
        /// </summary>
        protected void Initialise()
        {
            if (this.switchPreview == null)
            {
                if (this._viewModel != null)
                {
                    this._viewModel.ShouldShowMessage = true;
                }

                this.switchPreview = new SwitchPreviewWpf()
                {
                    DataContext = this._viewModel,
                };
            }

            if (this.elementHost == null)
            {
                this.elementHost = new ElementHost()
                {
                    Dock = DockStyle.Fill,
                };

                this.Controls.Add(this.elementHost);
            }

            if (this.elementHost.Child == null)
            {
                this.elementHost.Child = this.switchPreview;
            }
        }

        /// <summary>
        /// The timer is created stopped; ViewModelStartSecureAccessTimer starts it.
        /// </summary>
        public void InitializeTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += this.Timer_Check;
            _timer.Interval = TimeSpan.FromMilliseconds(30);
        }

        protected void Timer_Check(object sender, System.EventArgs e)
        {
            this.CheckCursorPosition();
        }

        /// <summary>
        /// Sets ShouldShowMessage from whether the mouse is over the pane. The test rectangle has
        /// the form's size, placed at the hosted child's top-left screen position. For example,
        /// with the child at (100, 200) and a 1000 by 751 form, a cursor at (1150, 300) is outside,
        /// since x must be at least 100 and below 1100, so the message is hidden.
        /// </summary>
        private void CheckCursorPosition()
        {
            if (elementHost?.Child == null)
            {
                return;
            }

            // A child that is not yet in a presentation source cannot be mapped to screen
            // coordinates, so the check waits for a later tick.
            var source = System.Windows.PresentationSource.FromVisual(elementHost?.Child);
            if (source == null)
            {
                return;
            }

            var test = this.elementHost?.Child.PointToScreen(new System.Windows.Point());
            var formlocation = new Point((int)test.Value.X, (int)test.Value.Y);
            var rect = this.GetRectOfObject(this, formlocation);
            var location = this.GetMousePositionWindowsForms();

            if (!rect.Contains(location))
            {
                this._viewModel.ShouldShowMessage = false;
            }
            else
            {
                this._viewModel.ShouldShowMessage = true;
            }
        }

        /// <summary>
        /// Gives a rectangle of f's size located at the given screen point, not at the form's own
        /// location.
        /// </summary>
        private Rectangle GetRectOfObject(System.Windows.Forms.Form f, Point location)
        {
            return new Rectangle()
            {
                Size = f.Size,
                Height = f.Height,
                Width = f.Width,
                Location = location,
            };
        }

        /// <summary>
        /// Reads the current cursor position in screen coordinates, which match the coordinates of
        /// the rectangle from GetRectOfObject.
        /// </summary>
        public Point GetMousePositionWindowsForms()
        {
            var point = System.Windows.Forms.Control.MousePosition;
            return new Point(point.X, point.Y);
        }




        /// <summary>
        /// Builds the designer layout: one ElementHost docked to fill a 1000 by 751 client area
        /// hosts the WPF preview, with DPI autoscaling. This is what exists before the first
        /// CleanUp and Initialise cycle.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SdxPreviewPane));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.switchPreview = new Obrabex.ControlLibraries.SecureMail.Controls.SwitchPreviewWpf();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(1000, 751);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "elementHost1";
            this.elementHost.Child = this.switchPreview;
            this.elementHost.BackColorTransparent = true;
            // 
            // SdxPreviewPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1000, 751);
            this.Controls.Add(this.elementHost);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "SdxPreviewPane";
            this.Text = "Obrabex Email";
            this.ResumeLayout(false);
        }
    }
}
