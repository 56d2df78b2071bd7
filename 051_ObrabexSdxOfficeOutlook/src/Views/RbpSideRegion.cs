namespace Obrabex.Sdx.Office.Outlook.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using AddinExpress.Extensions;
    using AddinExpress.OL;
    using AddinExpress.OL.Regions;
    using AddinExpress.OL.Regions.Wrapper;
    using Obrabex.Sdx.Office.Outlook.Analytic.Context;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.DataContracts;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.Messages;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Messages;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
    using Obrabex.Sdx.Server.Utilities;
    using Obrabex.Sdx.Server.Utilities.Storage;
    using GalaSoft.MvvmLight.Messaging;
    using Application = Microsoft.Office.Interop.Outlook.Application;
    using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
    using Obrabex.Libraries.Configuration.PolicySettings;

    /// <summary>
    /// A side panel that allows users to see what has been secured in the current message
    /// and to remove the Safe Recipient to BCC them.
    /// </summary>
    internal sealed partial class RbpSideRegion : ADXOlForm
    {
        public static CommonServiceLocator.IServiceLocator ServiceLocator { get; set; }

        private GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        private bool _showing;

        private System.ComponentModel.IContainer components;
        private ElementHost elementHost;

        public RbpSideRegion()
        {
            this.InitializeComponent();
            RegisterForMessages();

            ADXBeforeFormShow += new BeforeFormShow_EventHandler(BeforeFormShow);
            ADXAfterFormShow += new AfterFormShow_EventHandler(AfterFormShow);
            ADXAfterFormHide += new ADXAfterFormHideEventHandler(AfterFormHide);
        }

        public GalaSoft.MvvmLight.Messaging.IMessenger Messenger
        {
            get
            { return _messenger; }
            set
            {
                // Only the first messenger assigned is kept and registered, so later assignments
                // never register handlers twice. The show attempt still runs on every assignment.
                if (_messenger == null)
                {
                    _messenger = value;
                    RegisterForMessages();
                }
                RbpShowOnNewMessage();
            }
        }

        private void RegisterForMessages()
        {
            // Handlers are registered only when both the service locator and the messenger are
            // set. The constructor call does nothing until a messenger is assigned through the
            // property.
            if (ServiceLocator != null && _messenger != null)
            {
                _messenger.Register<RbpVisibilityChangeMessage>(this, this.RbpRequestVisibilityChange);
                _messenger.Register<LftVisibilityChangeMessage>(this, this.LftRequestVisibilityChange);
                _messenger.Register<RecipientsChangedMessage>(this, this.RbpRequestRecipientRemove);
                _messenger.Register<MoveAllRecipientsToBccMessage>(this, this.RbpRequestMoveAllRecipientsToBcc);
            }
        }

        protected override bool EnableHeader => false;

        /// <summary>
        /// Tell the ribbon when the panel is open or closed so that the buttons are put into the correct state.
        /// </summary>
        private void AfterFormShow()
        {
            _messenger.Send(new RibbonInvalidateMessage());
        }

        /// <summary> Tell the ribbon the panel has closed so that it can update its buttons. </summary>
        private void AfterFormHide(object sender, ADXAfterFormHideEventArgs e)
        {
            _messenger.Send(new RibbonInvalidateMessage());
        }

        /// <summary>
        /// Ensure that the form can't be shown if the region has been requested to be hidden.
        /// This is nessecary because the form IsVisible property is required in the ribbon to display
        /// the correct state. We cannot use the ribbon BeforeVisibleChange event because we want to prevent
        /// the form from opening.
        /// </summary>
        private void BeforeFormShow()
        {
            // The ADX show event cannot be cancelled here, so visibility is forced back to the
            // requested state. Without this, the host could open the panel after it was asked to
            // be hidden.
            this.Visible = _showing;
        }

        public void ShowForm()
        {
            // Repeated show requests are ignored while the panel is already marked as showing, so
            // analytics and the item flag are recorded once.
            if (!_showing)
            {
                var wrapper = this.GetWrapperForItem();
                // This reads wrapper.Item before the null check below, so it needs a non-null
                // wrapper.
                AnalyticsContext.SessionEntry(wrapper.Item).RbpPanelShow();

                if (wrapper != null)
                {
                    /// Store the current state of the side panel with the item we are on
                    var rbpItem = wrapper as IRiskBasedProtection;
                    if (rbpItem != null)
                    {
                        // The visibility is stored on the item so the panel state follows the item
                        // it belongs to.
                        rbpItem.SidePanelVisible = true;
                    }
                }

                _showing = true;
                base.Show();
            }
        }

        /// <summary>
        /// Hide the form but keep the showing state so that we can re-open the form.
        /// </summary>
        public void HideForm()
        {
            // The Visible check lets the form be hidden even when the host showed it without
            // ShowForm, for example before BeforeFormShow corrected it.
            if (_showing || this.Visible)
            {
                var wrapper = this.GetWrapperForItem();

                if (wrapper != null)
                {
                    /// Store the current state of the side panel with the item we are on
                    var rbpItem = wrapper as IRiskBasedProtection;
                    if (rbpItem != null)
                    {
                        rbpItem.SidePanelVisible = false;
                    }
                }

                // The flag is cleared before base.Hide so that a show raised during hiding is
                // blocked by BeforeFormShow.
                _showing = false;
                base.Hide();

                if (wrapper != null)
                {
                    AnalyticsContext.SessionEntry(wrapper.Item).RbpPanelHide();
                }
            }
        }

        /// <summary>
        /// Hide the form and remove any setting that will make the form open again automatically.
        /// </summary>
        /// <remarks>
        /// An example would be leaving an email then viewing a Secure Mail message, by hiding the RBP panel
        /// when the user leaves the message the panel will not be forced to re-open.
        /// </remarks>
        public override void Hide()
        {
            // Unlike HideForm, this leaves the item's SidePanelVisible flag and analytics
            // untouched.
            _showing = false;
            base.Hide();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.RegisterForEvents();
        }

        /// <summary>Hooks the explorer's inline response close, so the panel closes with an inline reply.</summary>
        private void RegisterForEvents()
        {
            if (ExplorerObj is Microsoft.Office.Interop.Outlook.ExplorerEvents_10_Event explorer)
            {
                explorer.InlineResponseClose += Explorer_InlineResponseClose;
            }
        }

        private void Explorer_InlineResponseClose()
        {
            this.HideForm();
            var sideBar = this.elementHost.Child as RbpSideBar;
            if (sideBar != null)
            {
                sideBar.DataContext = null;
            }
        }

        #region Form Visibility

        private void LftRequestVisibilityChange(LftVisibilityChangeMessage message)
        {
            // The messenger may send from any thread, so the form is touched only on the UI
            // dispatcher. Invoke blocks the sender until the work finishes.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                var wrapper = this.GetWrapperForItem();
                if (wrapper != null)
                {
                    // Only a visible LFT panel for the same item closes this one; hiding LFT never
                    // reopens it.
                    if (wrapper.Id.Equals(message.Content.Identifier) && message.Content.Visible)
                    {
                        this.HideForm();
                    }
                }
            });
        }

        private void RbpRequestVisibilityChange(RbpVisibilityChangeMessage message)
        {
            Globals.SwitchAddin.Trace(
                AddinEventIds.RbpRequestVisibilityChangeStarted,
                new object[] { message.Content.Visible });
                
            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Globals.SwitchAddin.Trace(
                    AddinEventIds.RbpRequestVisibilityChangeDispatcherInvokeBegin,
                    new object[] { message.Content.Visible });
                var wrapper = this.GetWrapperForItem();
                if (wrapper != null)
                {
                    if (wrapper.Id.Equals(message.Content.Identifier))
                    {
                        if (message.Content.Visible)
                        {
                            // The WPF sidebar is created lazily on first show, and the mouse hook
                            // is attached once with it. Focus tracking only starts after this
                            // point.
                            if (this.elementHost.Child == null)
                            {
                                this.elementHost.Child = new RbpSideBar();
                                this.elementHost.Child.MouseEnter += MouseEntered;
                            }

                            ((RbpSideBar)this.elementHost.Child).DataContext = wrapper.As<IRiskBasedProtection>().RiskBasedProtectionViewModel;
                            this.ShowForm();
                        }
                        else
                        {
                            HideForm();
                        }
                    }
                }

                Globals.SwitchAddin.Trace(
                    AddinEventIds.RbpRequestVisibilityChangeDispatcherInvokeEnd,
                    new object[] { message.Content.Visible });
            });

            Globals.SwitchAddin.Trace(
                AddinEventIds.RbpRequestVisibilityChangeFinished,
                new object[] { message.Content.Visible });
        }

        /// <summary>
        /// Attempt to show the Risk Based Protection side panel.
        /// </summary>
        /// <remarks>
        /// When messages are composed from outside sources (such as from an appointment email or
        /// opened locally from draft folder) the added events don't trigger correctly because the
        /// inspector is already visible instead of being re-created.
        /// We need to force the pane open when it detects that this is a new message.
        /// </remarks>
        private void RbpShowOnNewMessage()
        {
            // The panel opens automatically only when prevention is enforced. This requires
            // ServiceLocator to be set before the messenger is assigned.
            if(!(bool)ServiceLocator.GetInstance<IPreventSettings>().EnforcePrevent)
            {
                return;
            }

            GalaSoft.MvvmLight.Threading.DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                var wrapper = this.GetWrapperForItem();
                if (wrapper != null)
                {
                    // This uses the same lazy creation as the visibility handler; both paths must
                    // attach MouseEntered exactly once.
                    if (this.elementHost.Child == null)
                    {
                        this.elementHost.Child = new RbpSideBar();
                        this.elementHost.Child.MouseEnter += MouseEntered;
                    }

                    ((RbpSideBar)this.elementHost.Child).DataContext = wrapper.As<IRiskBasedProtection>().RiskBasedProtectionViewModel;
                    this.ShowForm();
                }
            });
        }
        #endregion

        #region Recipient Remove
        private void RbpRequestRecipientRemove(RecipientsChangedMessage message)
        {
            var wrapper = this.GetWrapperForItem();
            // The message applies only when its Id matches the item this panel is attached to; a
            // null wrapper never matches. Mail items are tried first and return early, so an
            // appointment is handled only when the item is not a MailItem.
            if (IdsMatch(wrapper, message))
            {
                var mail = wrapper.Item as MailItem;
                if (mail != null)
                {
                    this.RbpRequestRecipientRemove(message, mail);
                    return;
                }
            }

            if (IdsMatch(wrapper, message))
            {
                var appt = wrapper.Item as Microsoft.Office.Interop.Outlook.AppointmentItem;
                if (appt != null)
                {
                    this.RbpRequestRecipientRemove(message, appt);
                }
            }
        }

        /// <summary>
        /// Replace the recipients of the mail item with the To, Cc and Bcc recipients of the message.
        /// </summary>
        /// <remarks>
        /// Recipients of unknown type are added to the field that last had the focus in the inspector.
        /// </remarks>
        private void RbpRequestRecipientRemove(RecipientsChangedMessage message, MailItem m)
        {
            var recipientsTo = message.That(x => x.RecipientType == RecipientType.To);
            var recipientsCc = message.That(x => x.RecipientType == RecipientType.Cc);
            var recipientsBcc = message.That(x => x.RecipientType == RecipientType.Bcc);
            var recipientsUnknown = message.That(x => x.RecipientType == RecipientType.Unknown);

            // Unknown recipients follow the field the mouse last found focused when it entered the
            // panel. Unknown focus, or no focus recorded yet, sends them to To. Example: with Cc
            // recorded, two To and one Unknown recipient give two To and one Cc.
            switch (_inspectorFocusedControl)
            {
                case InspectorFocusedControl.To:
                case InspectorFocusedControl.Unknown:
                    recipientsTo = recipientsTo.Concat(recipientsUnknown);
                    break;
                case InspectorFocusedControl.Cc:
                    recipientsCc = recipientsCc.Concat(recipientsUnknown);
                    break;
                case InspectorFocusedControl.Bcc:
                    recipientsBcc = recipientsBcc.Concat(recipientsUnknown);
                    break;
            }

            // Every recipient is removed before the lists are added back, so the message contents
            // become the full recipient set. Anyone the message leaves out is dropped from the
            // item.
            m.RemoveAllRecipients();

            // The Type values 1, 2 and 3 map to To, Cc and Bcc in this order; the same values are
            // used for the appointment below.
            recipientsTo.ForEach(r => { m.Recipients.Add(r.Smtp).Type = 1; });
            recipientsCc.ForEach(r => { m.Recipients.Add(r.Smtp).Type = 2; });
            recipientsBcc.ForEach(r => { m.Recipients.Add(r.Smtp).Type = 3; });

            // Resolution runs once after all adds rather than after each one.
            m.Recipients.ResolveAll();
        }

        /// <summary>
        /// Replace the recipients of the appointment with the To and Cc recipients of the message.
        /// </summary>
        /// <remarks>
        /// Recipients of unknown type are added to the field that last had the focus in the inspector.
        /// </remarks>
        private void RbpRequestRecipientRemove(RecipientsChangedMessage message, Microsoft.Office.Interop.Outlook.AppointmentItem a)
        {
            var recipientsTo = message.That(x => x.RecipientType == RecipientType.To);
            var recipientsCc = message.That(x => x.RecipientType == RecipientType.Cc);
            var recipientsUnknown = message.That(x => x.RecipientType == RecipientType.Unknown);

            // Appointments have no Bcc field, so a recorded Bcc focus matches no case here. In
            // that case unknown recipients are not added back and are lost after the removal
            // below.
            switch (_inspectorFocusedControl)
            {
                case InspectorFocusedControl.To:
                case InspectorFocusedControl.Unknown:
                    recipientsTo = recipientsTo.Concat(recipientsUnknown);
                    break;
                case InspectorFocusedControl.Cc:
                    recipientsCc = recipientsCc.Concat(recipientsUnknown);
                    break;
            }

            a.RemoveAllRecipients();

            recipientsTo.ForEach(r => { a.Recipients.Add(r.Smtp).Type = 1; });
            recipientsCc.ForEach(r => { a.Recipients.Add(r.Smtp).Type = 2; });

            a.Recipients.ResolveAll();
        }
        #endregion

        #region Move All To Bcc
        private void RbpRequestMoveAllRecipientsToBcc(MoveAllRecipientsToBccMessage message)
        {
            var wrapper = this.GetWrapperForItem();
            if (IdsMatch(wrapper, message))
            {
                var mail = wrapper.Item as MailItem;
                if (mail != null)
                {
                    var recipientsUnknown = message.That(x => x.RecipientType == RecipientType.Unknown).ToList();
                    if (recipientsUnknown.Any())
                    {
                        foreach (var recipient in recipientsUnknown)
                        {
                            Globals.SwitchAddin.Trace(
                                AddinEventIds.UnknownRecipientFound,
                                new object[] { recipient.Address });
                        }

                        // Unknown recipients are taken off before the move, so only known
                        // recipients end up in Bcc.
                        mail.RemoveAllRecipients(recipientsUnknown);
                    }

                    mail.MoveAllRecipientsToBcc();
                    mail.Recipients.ResolveAll();

                    // This fetches the wrapper again rather than reusing the one already checked
                    // above.
                    AnalyticsContext.SessionEntry(this.GetWrapperForItem().Item).MovedToBcc();
                }
            }
        }
        #endregion

        #region Comparers
        private bool IdsMatch(ISdxWrapper wrapper, MoveAllRecipientsToBccMessage message)
        {
            if (wrapper == null)
            {
                return false;
            }

            return wrapper.Id.Equals(message.Content.Identifier);
        }

        private bool IdsMatch(ISdxWrapper wrapper, RecipientsChangedMessage message)
        {
            if (wrapper == null)
            {
                return false;
            }

            return wrapper.Id.Equals(message.Content.Id);
        }
        #endregion

        #region Mouse Over and Focused Control

        private InspectorFocusedControl _inspectorFocusedControl;

        private void MouseEntered(object sender, MouseEventArgs e)
        {
            // Get the current active window
            IntPtr wHandle = GetActiveWindowHandle();

            // Only dig deeper of we have an active window
            if (wHandle != IntPtr.Zero)
            {
                // Query Outlook via window handle to find the currently focused control type
                var focusedControl = OutlookWindowsTools.GetFocusedControlForInspector(wHandle);

                // If the user has focused on a region control record
                if (focusedControl != InspectorFocusedControl.Unknown)
                {
                    // Record for future use when required
                    _inspectorFocusedControl = focusedControl;
                }
            }
        }

        private IntPtr GetActiveWindowHandle()
        {
            IntPtr wHandle = IntPtr.Zero;

            if (InspectorObj != null)
            {
                wHandle = new OutlookWin32Window(InspectorObj as Microsoft.Office.Interop.Outlook.Inspector).Handle;
            }

            // When both objects are set, the explorer handle takes precedence over the inspector
            // handle.
            if (ExplorerObj != null)
            {
                wHandle = new OutlookWin32Window(ExplorerObj as Microsoft.Office.Interop.Outlook.Explorer).Handle;
            }
            return wHandle;
        }
        #endregion

        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();

                // Only the visibility message is unregistered here; the other three registrations
                // stay with the messenger.
                _messenger?.Unregister<RbpVisibilityChangeMessage>(this, RbpRequestVisibilityChange);

                ADXBeforeFormShow -= new BeforeFormShow_EventHandler(BeforeFormShow);

                this.elementHost?.Dispose();
            }

            // This is cleared even when finalizing, so later handlers that dereference elementHost
            // must not run after disposal.
            this.elementHost = null;

            base.Dispose(disposing);
        }
        #endregion

        #region Designer
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RbpSideRegion));
            this.elementHost = new ElementHost();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.AutoSize = true;
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Margin = new System.Windows.Forms.Padding(72, 33, 72, 33);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(525, 450);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "elementHost";
            this.elementHost.Child = null;
            this.elementHost.BackColorTransparent = true;
            // 
            // RbpSideRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(525, 450);
            this.Controls.Add(this.elementHost);
            this.DoubleBuffered = true;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Location = new System.Drawing.Point(0, 0);
            this.Margin = new System.Windows.Forms.Padding(72, 33, 72, 33);
            this.Name = "RbpSideRegion";
            this.Text = "";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
