/*
 * Hosts a WPF LftSideBar inside an Add-in Express Outlook form and shows or hides it in response
 * to messenger messages about one mail item. Messages are marshalled to the UI dispatcher and
 * matched to this form by comparing their identifier with the Id of the wrapper for the form's
 * current item. The _showing flag records whether the panel was asked to show, and BeforeFormShow
 * copies it into Visible, so the form stays hidden when the host shows it unprompted. The sidebar
 * binds to the item's AttachmentsViewModel, which is picked up the first time the form is shown.
 */
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.OL;
using CommonServiceLocator;
using Obrabex.ControlLibraries.SecureMail.Controls;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Office.Interop.Outlook;
using OfficeTools = Microsoft.Office.Tools.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Views {
    internal sealed class LftMailItemSide : ADXOlForm {
        /// <summary>
        /// Must be set before any form is constructed for the constructor to find a messenger;
        /// otherwise the Messenger setter has to supply one.
        /// </summary>
        public static IServiceLocator ServiceLocator { get; set; }

        protected override bool EnableHeader => false;

        public IMessenger Messenger {
            get => _messenger;
            // Only the first non-null assignment is kept and triggers registration, so a messenger
            // already set by the constructor is never replaced or registered twice.
            set {
                if (_messenger == null) {
                    _messenger = value;
                    RegisterForMessages();
                }
            }
        }

        public LftMailItemSide() {
            InitializeComponent();

            _messenger = ServiceLocator?.GetInstance<IMessenger>();
            RegisterForMessages();

            ADXBeforeFormShow += BeforeFormShow;
            ADXAfterFormShow += AfterFormShow;
            ADXAfterFormHide += AfterFormHide;
        }

        private void RegisterForMessages() {
            if (_messenger != null) {
                _messenger.Register<LftVisibilityChangeMessage>(this, LftRequestVisibilityChange);
                _messenger.Register<RbpVisibilityChangeMessage>(this, RbpRequestVisibilityChange);
            }
        }

        /// <summary>
        /// Sends RibbonInvalidateMessage so that ribbon listeners can refresh once the panel
        /// appears.
        /// </summary>
        private void AfterFormShow() {
            _messenger.Send(new RibbonInvalidateMessage());
        }

        private void AfterFormHide(object sender, AddinExpress.OL.ADXOlForm.ADXAfterFormHideEventArgs e) {
            _messenger.Send(new RibbonInvalidateMessage());
        }

        private void BeforeFormShow() {
            // Forces Visible to follow _showing, so the form only appears after a ShowForm call.
            Visible = _showing;
            SetViewModel();
        }

        public void ShowForm() {
            // Repeated calls are ignored, so the analytics show event is recorded once per show.
            if (!_showing) {
                var wrapper = this.GetWrapperForItem();
                var context = AnalyticsContext.SessionEntry(wrapper.Item);
                context.LftPanelShow();
                _showing = true;
                Show();
            }
        }

        public void HideForm() {
            // Visible is also checked, so a form the host shows without ShowForm is still hidden
            // and logged.
            if (_showing || Visible) {
                var wrapper = this.GetWrapperForItem();
                var context = AnalyticsContext.SessionEntry(wrapper.Item);
                context.LftPanelHide();
                _showing = false;
                Hide();
            }
        }

        public override void Hide() {
            // Resetting the flag here as well keeps _showing in step when the host itself hides
            // the form.
            _showing = false;
            base.Hide();
        }

        private void RbpRequestVisibilityChange(RbpVisibilityChangeMessage message) {
            // Invoke runs the body on the UI thread and waits, so form calls happen on the thread
            // that owns the controls, whichever thread sent the message.
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                var wrapper = this.GetWrapperForItem();
                if (wrapper != null) {
                    // Every form instance receives the broadcast. Only the one whose item Id
                    // matches hides itself when that item's Rbp panel becomes visible, and then
                    // the ribbon is refreshed.
                    if (wrapper.Id.Equals(message.Content.Identifier) && message.Content.Visible) {
                        HideForm();
                        Globals.SwitchAddin.InvalidateRibbon();
                    }
                }
            });
        }

        private void LftRequestVisibilityChange(LftVisibilityChangeMessage message) {
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                var wrapper = this.GetWrapperForItem();
                if (wrapper != null) {
                    if (wrapper.Id.Equals(message.Content.Identifier)) {
                        if (message.Content.Visible) {
                            // Setting LargeFileActive keeps the state on the item's view model,
                            // which SetViewModel reads when it first binds.
                            var model = wrapper.As<IAttachments>().AttachmentsViewModel;
                            model.LargeFileActive = true;

                            // The sidebar is created once and reused; only its DataContext is
                            // reassigned.
                            if (elementHost.Child == null) {
                                elementHost.Child = new LftSideBar();
                            }

                            ((LftSideBar) elementHost.Child).DataContext = model;
                            ShowForm();
                        } else {
                            HideForm();
                        }
                    }
                }
            });
        }

        private void ViewModelShowAddFileDialog(object sender, System.EventArgs e) {
            var dialog = new OpenFileDialog {
                Multiselect = true
            };

            // The dialog is parented to Outlook's active window. Each chosen file goes to the view
            // model in turn, and cancelling adds nothing.
            if (dialog.ShowDialog(new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveWindow())) == DialogResult.OK) {
                foreach (var fileName in dialog.FileNames) {
                    _viewModel.AddLftAttachment(fileName);
                }
            }
        }

        private void SetViewModel() {
            // Runs only on the first show; later shows reuse the cached view model, so the dialog
            // handler is attached once.
            if (_viewModel == null) {
                var wrapper = this.GetWrapperForItem();
                var wrapped = wrapper.As<IAttachments>();
                if (wrapped != null) {
                    _viewModel = wrapped.AttachmentsViewModel;
                    // If the item is already in LargeFileActive mode, the sidebar is bound and
                    // shown straight away.
                    if (_viewModel.LargeFileActive) {
                        if (elementHost.Child == null) {
                            elementHost.Child = new LftSideBar();
                        }

                        ((LftSideBar) elementHost.Child).DataContext = wrapped.AttachmentsViewModel;
                        ShowForm();
                        Globals.SwitchAddin.InvalidateRibbon();
                    }

                    _viewModel.ShowAddFileDialog += ViewModelShowAddFileDialog;
                }
            }
        }

        /// <summary>
        /// Releases the designer components and the WPF host and unhooks BeforeFormShow, so the
        /// form no longer reacts to show events.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }

                ADXBeforeFormShow -= BeforeFormShow;
                elementHost.Dispose();
            }

            elementHost = null;

            base.Dispose(disposing);
        }

        #region Minor Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private AttachmentsViewModel _viewModel;
        private IMessenger _messenger;
        /// <summary>
        /// True between ShowForm and HideForm or Hide; BeforeFormShow reads it to decide
        /// visibility.
        /// </summary>
        private bool _showing;

        #endregion

        #region Windows Form Designer generated code

         private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LftMailItemSide));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Margin = new System.Windows.Forms.Padding(4);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(525, 450);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "elementHost1";
            this.elementHost.Child = null;
            this.elementHost.BackColorTransparent = true;
            // 
            // LftMailItemSide
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(525, 450);
            this.Controls.Add(this.elementHost);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "LftMailItemSide";
            this.Text = "LFTMailIItemSide";
            this.ResumeLayout(false);
        }

        #endregion
    }

}
