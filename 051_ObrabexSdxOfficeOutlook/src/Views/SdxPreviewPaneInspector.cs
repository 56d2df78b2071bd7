/*
 * Inspector-window variant of the secure preview pane. It takes the mail item open in an Outlook
 * inspector, gets the add-in's wrapper and preview view model for it, hooks the view model's
 * events to handlers from the base pane, and then fills the view model asynchronously from an
 * OutlookPreviewModel built from the item. If the item has no wrapper or no entry ID, it falls
 * back to the reading pane. Decrypt refreshes the same view model for the current item. CleanUp
 * unhooks the handlers, disposes the view model and stops the timer.
 */
using System.ComponentModel;

namespace Obrabex.Sdx.Office.Outlook.Views
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Analytic.Context;
    using ControlLibraries.SecureMail;
    using ControlLibraries.SecureMail.Controls;
    using ControlLibraries.SecureMail.ViewModels;
    using Libraries.Configuration.PolicySettings;
    using libraries.OutlookDeveloperFramework.Com;
    using Microsoft.Office.Interop.Outlook;
    using SecureMail;
    using Wrappers.Interfaces;
    using Exception = System.Exception;
    using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

    internal sealed class SdxPreviewPaneInspector : SdxPreviewPane
    {
        protected SwitchPreviewWpf hostedComponent1;

        protected override async void SetViewModel()
        {
            // This guard runs setup only once per view model. CleanUp sets _viewModel back to
            // null, which lets setup run again.
            if (_viewModel != null)
                return;

            try
            {
                OutlookPreviewModel model = null;

                // will  only produce a valid wrapper when the current item is valid it returns null sometimes!!
                using (ComObjectWrapper<Microsoft.Office.Interop.Outlook.MailItem> comObjectWrapper = ((InspectorObj as Inspector)?.CurrentItem as MailItem).WithComCleanup())
                {
                    // The using block releases the COM mail item when it ends. Everything that
                    // needs the live item must happen inside it.
                    var wrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.InterfaceExtensions.As<ISdxItemWrapper>(Globals.SwitchAddin.OperationalMode.GetWrapperForItem(comObjectWrapper.Resource));

                    if (wrapper is null)
                    {
                        ShowReadingPane();
                        return;
                    }

                    if (wrapper.EntryId is null)
                    {
                        ShowReadingPane();
                        return;
                    }

                    _viewModel = InterfaceExtensions.As<IPreview>(wrapper).PreviewViewModel;
                    _viewModel.AnalyticsCallback = new InspectorAnalyticsCallback(wrapper);
                    _viewModel.EntryId = comObjectWrapper.Resource?.EntryID;
                    _viewModel.Inspector = true;
                    _viewModel.PropertyChanged += ViewModelPropertyChanged;
                    _viewModel.OnReply += ViewModelOnReply;
                    _viewModel.OnForward += ViewModelOnForward;
                    _viewModel.OnSaveAttachment += ViewModelOnSaveAttachment;
                    _viewModel.OnDownloadAttachment += ViewModelOnDownloadAttachment;
                    var protectSettings = ServiceLocator?.GetInstance<IProtectSettings>()?.ProtectIsEnabled;

                    // A null result means no service or setting could be read. In that case, as
                    // when protection is enabled, decryption stays available. Only an explicit
                    // false leaves OnDecrypt unhooked.
                    if (protectSettings is null || (bool)protectSettings)
                    {
                        _viewModel.OnDecrypt += ViewModelOnDecrypt;
                    }

                    _viewModel.OnPermanentDecrypt += ViewModelOnPermanentDecrypt;
                    _viewModel.StartSecureAccessTimer += ViewModelStartSecureAccessTimer;
                    // The DataContext is bound before the model is built. Create takes _viewModel
                    // by ref, so the null check after the using block is still needed.
                    switchPreview.DataContext = _viewModel;

                    model = OutlookPreviewModel.Create(comObjectWrapper.Resource, ref _viewModel);
                }

                if (_viewModel != null)
                {
                    // Update and any automatic permanent decrypt run after the COM wrapper has
                    // been disposed. They use only the prepared model.
                    await _viewModel.Update(model);

                    if (_viewModel.CanPermanentDecrypt)
                        TryAutomaticPermanentDecrypt(model);
                }

                // Exceptions from the awaited Update also land in the catch below, because the
                // await is inside the try.
                model = null;
            }
            catch (Exception)
            {
                /* Intentional no handling here. Viewmodel may be null when setting the */
                /* datacontext, this is ok as we have a default preview pane */
            }
        }

        protected override async void Decrypt()
        {
            MailItem outlookItem = (InspectorObj as Inspector)?.CurrentItem as MailItem;

            if (outlookItem == null || outlookItem.EntryID == null)
            {
                ShowReadingPane();
                return;
            }

            // If the same entry is requested again and the view is not in the Decrypted state, the
            // call returns early. _prevId is updated only after this check.
            if (outlookItem.EntryID == _prevId && _viewModel.State != PreviewState.Decrypted)
                return;

            _prevId = outlookItem?.EntryID;

            OutlookPreviewModel model = OutlookPreviewModel.Create(outlookItem, ref _viewModel);

            // The item is released right after the model is built, before Update is awaited.
            Marshal.ReleaseComObject(outlookItem);

            await _viewModel.Update(model);

            model = null;
        }

        private void BeforeFormShow()
        {
            // SetViewModel is async void and is not awaited here, so the form can appear before
            // the preview content has loaded.
            SetViewModel();
        }

        protected override void Dispose(bool disposing)
        {
            // Event handlers and the timer are torn down only on explicit disposal, not from a
            // finalizer.
            if (disposing)
                CleanUp();

            base.Dispose(disposing);
        }

        protected override void CleanUp()
        {
            base.CleanUp();

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
                _viewModel.OnReply -= ViewModelOnReply;
                _viewModel.OnForward -= ViewModelOnForward;
                _viewModel.OnSaveAttachment -= ViewModelOnSaveAttachment;
                _viewModel.OnDownloadAttachment -= ViewModelOnDownloadAttachment;
                // Unhooking OnDecrypt is harmless even when SetViewModel never subscribed it,
                // because removing an absent handler does nothing.
                _viewModel.OnDecrypt -= ViewModelOnDecrypt;
                _viewModel.OnPermanentDecrypt -= ViewModelOnPermanentDecrypt;
                _viewModel.Dispose();
                _viewModel = null;
            }

            if (_timer != null)
            {
                _timer.Tick -= Timer_Check;
                _timer.Stop();
                _timer = null;
            }
        }


        public override void ShowForm()
        {
            // The flag is set before Show so that handlers raised during showing already see the
            // form as showing.
            _showing = true;
            Show();
            Activate();
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SdxPreviewPaneInspector));
            this.hostedComponent1 = new SwitchPreviewWpf();
            this.SuspendLayout();

            // 
            // elementHost
            // 
            this.elementHost.Size = new Size(1000, 751);
            this.elementHost.Child = this.hostedComponent1;
            // 
            // SdxPreviewPaneInspector
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Location = new Point(0, 0);
            this.Name = "SdxPreviewPaneInspector";
            this.ResumeLayout(false);
        }
    }
}
