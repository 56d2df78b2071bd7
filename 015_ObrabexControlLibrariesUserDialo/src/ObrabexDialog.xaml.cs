/*
 * Hosts one dialog window that asks the user a question, shows a notice or follows a download, and
 * publishes the user's answer through the mediator. Each As* method fills the DialogContainer
 * through a chain of builder calls, giving it the message and the lambdas for its buttons, then
 * shows the window. Several of these methods then block in a nested dispatcher loop, which ends
 * only when a response helper calls Dispatcher.ExitAllFrames. On load, the window also scales
 * itself to the DPI of its monitor, follows later DPI changes through a window-message hook, and
 * picks a light or dark resource set from the registry.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
using Obrabex.ControlLibraries.UserDialogs.Utils;
using MediatR;
using Obrabex.ControlLibraries.UserDialogs.Controls;
using Obrabex.Libraries.Registrar.ThemeKeys;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using static System.Environment;
using System.Windows.Media.Animation;
using Obrabex.ControlLibraries.Titlebar;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Obrabex.ControlLibraries.UserDialogs
{
    /// <summary>
    /// Interaction logic for ObrabexDialog.xaml
    /// </summary>
    public partial class ObrabexDialog : IObrabexDialog
    {
        // The IMediator this dialog will push its responses on to
        private readonly IMediator _mediator;
        // The window handle of the window that owns this dialog
        private readonly IntPtr _ownerWindow;
        // Track whether the dialog has been closed by publishing a message
        private bool _closedByMessage;
        /// <summary>
        /// Window source of this dialog. The DPI hook is attached to it, and it is read again
        /// whenever sizing is done.
        /// </summary>
        private HwndSource _source;
        /// <summary>
        /// DPI that WPF is rendering at, worked out from the device transform. Together with the Y
        /// field, it is the divisor for the monitor DPI when the scale factors are computed.
        /// </summary>
        private double _wpfDpiX;
        private double _wpfDpiY;
        /// <summary>
        /// DPI last reported for the monitor. It stays 0 until DoSizeing runs, and
        /// OnLocationChanged returns early while it is 0.
        /// </summary>
        private double _currentDpi;
        /// <summary>
        /// Monitor DPI divided by WPF DPI. A value of 1 on both axes means no layout transform is
        /// applied.
        /// </summary>
        private double _scaleFactorX;
        private double _scaleFactorY;
        /// <summary>
        /// Win32 message that the system sends when the window's DPI changes.
        /// </summary>
        private const int WM_DPICHANGED = 0x2E0;
        // Provides a callback to guarantee when the prompt is shown to the user.
        public Action PromptShown { get; set; } = delegate { };
        // provide a callback to guarantee when the prompt has closed
        public Action PromptClosing { get; set; } = delegate { };

        /// <summary>
        /// Hooks DPI handling once the native window exists, which is the earliest point where a
        /// window source and handle are available.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {

            base.OnSourceInitialized(e);
            // DPI hooking and sizing run only when the OS version is above 6.2. On older versions,
            // _currentDpi stays 0, so later location changes leave MaxHeight untouched.
            if (Environment.OSVersion.Version > new System.Version(6, 2))
            {
                // WndProc returns zero and never sets handled, so the message still reaches the
                // window's normal processing after the hook reacts to it.
                _source = PresentationSource.FromVisual(this) as HwndSource;
                _source?.AddHook(WndProc);
                // DoSizeing must run before OnLocationChanged, because that handler does nothing
                // until _currentDpi has been set here.
                DoSizeing();
                // Called by hand, with null arguments, to apply the monitor-based height limit for
                // the first position, before any real move happens.
                OnLocationChanged(null, null);
                
            }
            //This MUST exist to avoid issues with scaling of the DIALOG
            this.Show();
         
            
            

        }

        /// <summary>
        /// Main constructor. The mediator receives every response published by the button actions,
        /// and the owner handle is used for centring and repositioning.
        /// </summary>
        public ObrabexDialog(IMediator mediator, IntPtr ownerWindow)
        {
            // The window is hidden before the content is built. It is shown later, either by
            // OnSourceInitialized or by the As* method that fills it.
            Hide();
            InitializeComponent();
            //limit the height to the primary screen height, allowing for the title bar and footer
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight-100;

            // The mediator will be the object that forwards our responses to the requestor
            _mediator = mediator;
            // Handle of the owner window, passed to WindowUtils so that the dialog is placed over
            // that window.
            _ownerWindow = ownerWindow;
            // Each later move recomputes MaxHeight from the work area of the monitor the dialog is
            // now on.
            LocationChanged += OnLocationChanged;
            // Runs after InitializeComponent, so the skin dictionaries replace the window's
            // resources that were already loaded.
            ConfigureBrandingFromRegistry();
            // Centring waits for Loaded, when the window's size is known.
            Loaded += ObrabexDialog_Loaded;
        }
        // Not the default constructor, purely here for XAML designer and/or unit testing
        public ObrabexDialog()
        {
            // Designer and test constructor. No mediator is set, so the null-conditional Publish
            // calls below do nothing, and no location, Loaded or DPI-related handlers are
            // attached.
            Hide();
            InitializeComponent();
            //limit the height to the primary screen height, allowing for the title bar and footer
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight - 100;
            // Branding still applies here, so designer previews show the current light or dark
            // skin.
            ConfigureBrandingFromRegistry();
        }
        /// <summary>
        /// Window-message hook. It reacts only to DPI changes, and leaves every message for normal
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only the DPI-change message is handled. Every other message passes through
            // untouched.
            if (msg == WM_DPICHANGED)
            {
                var oldDpi = _currentDpi;
                // The low word of wParam holds the new X-axis DPI. Casting to short keeps just
                // that word, and the same value is then used for both axes.
                _currentDpi = (short)(long)wParam;
                var newDpi = _currentDpi;
                // The layout is rescaled only when the DPI really changed. For example, a move
                // from 96 to 144 with WPF at 96 gives factors of 1.5.
                if(Math.Abs(oldDpi - newDpi) != 0)
                {
                    // Example: monitor DPI 120 and WPF DPI 96 give 1.25. Content is then enlarged
                    // by a quarter on this axis.
                    _scaleFactorX = _currentDpi / _wpfDpiX;
                    _scaleFactorY = _currentDpi / _wpfDpiY;
                    UpdateLayoutTransform(_scaleFactorX, _scaleFactorY);
                }
            }

            // Returning zero, with handled left false, lets default window processing run as well.
            return IntPtr.Zero;
        }
        /// <summary>
        /// Runs after the first render, once the window has its final size, so that placement can
        /// take that size into account.
        /// </summary>
        protected override void OnContentRendered(System.EventArgs e)
        {
            base.OnContentRendered(e);
            // If displayed on a monitor other than the current one, reposition such that the
            // centre is on the same monitor.
            WindowUtils.Reposition(this, _ownerWindow);
        }
        /// <summary>
        /// Caps the dialog height to its current monitor. Example: a work area 1040 pixels tall
        /// gives (1040 - 100) * 0.8 = 752.
        /// </summary>
        private void OnLocationChanged(object sender, System.EventArgs e)
        {
            // A value of 0 means DoSizeing never ran, either on an older OS or before source
            // initialisation. In that case the constructor's height limit is kept.
            if (_currentDpi == 0)
            {
                return;
            }
            // The handle is fetched fresh each time, so the lookup always uses the monitor under
            // the window's current position.
            var interopHelper = new WindowInteropHelper(this);
            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(interopHelper.Handle);
            var monitor = DpiHelper.GetMonitorInfoForHwnd(hwndSource.Handle);
            // The absolute value keeps the height positive whatever the order of top and bottom.
            // The 100-pixel reserve and the 0.8 factor make the cap smaller than in the
            // constructor.
            this.MaxHeight = (System.Math.Abs(monitor.WorkArea.Top - monitor.WorkArea.Bottom) - 100) * .8;
        }
        /// <summary>
        /// Sets the starting DPI state and scale factors, resizes the window, and applies a
        /// matching layout transform. It finally repositions the window relative to its owner.
        /// </summary>
        private void DoSizeing()
        {
            // The source is looked up again here, so this method can also be called on its own.
            _source = PresentationSource.FromVisual(this) as HwndSource;
            if (_source != null)
            {
                if (_source.CompositionTarget != null)
                {
                    // M11 is the device transform's X scale. For example, 1.25 gives 96 * 1.25 =
                    // 120 DPI.
                    _wpfDpiX = 96.0 * _source.CompositionTarget.TransformToDevice.M11;
                    _wpfDpiY = 96.0 * _source.CompositionTarget.TransformToDevice.M22;
                }

                // Reads the actual DPI of the monitor that holds the window. It is compared with
                // WPF's DPI to detect a mismatch.
                _currentDpi = DpiHelper.GetDpiForHwnd(_source.Handle);
                // Example: monitor 144 and WPF 96 give 1.5. Both factors stay 1 when the two DPI
                // values agree.
                _scaleFactorX = _currentDpi / _wpfDpiX;
                _scaleFactorY = _currentDpi / _wpfDpiY;
                // Width and height are multiplied by the same factors that the layout transform
                // uses, so the window grows along with its scaled content. For example, 400 wide
                // becomes 600 at a factor of 1.5.
                this.Width *= _scaleFactorX;
                this.Height *= _scaleFactorY;
                UpdateLayoutTransform(_scaleFactorX, _scaleFactorY);
            }
            // Repositioning runs even when no source was found, so the dialog is still placed
            // relative to its owner.
            WindowUtils.Reposition(this, _ownerWindow);
        }
        /// <summary>
        /// Applies or removes the scaling on the window's first visual child. Callers must set the
        /// _scaleFactor fields before calling, because the test reads those fields, not the
        /// arguments.
        /// </summary>
        private void UpdateLayoutTransform(double scaleFactorX, double scaleFactorY)
        {
            // The first visual child of the window is its root content. Scaling it scales the
            // whole dialog.
            Visual uiVisual = GetVisualChild(0);
            // Any factor other than 1 on either axis installs a ScaleTransform. Factors of exactly
            // 1 on both axes clear it instead.
            if (_scaleFactorX != 1 || _scaleFactorY != 1)
            {
                ScaleTransform vTrans = new ScaleTransform(scaleFactorX, scaleFactorY);

                if (uiVisual != null)
                {
                    // A layout transform, unlike a render transform, takes part in measuring. The
                    // window's size therefore follows the scaled content.
                    uiVisual.SetValue(LayoutTransformProperty, vTrans);
                }
            }
            else
            {
                // The transform is cleared, so that a return to matching DPI undoes an earlier
                // scale.
                uiVisual?.SetValue(LayoutTransformProperty, null);
            }
            
        }

        /// <summary>
        /// Sets up closing behaviour for the DLP-style dialogs and returns this dialog, so the call
        /// can be chained.
        /// </summary>
        public IObrabexDialog ConfigureForDlpDialog()
        {
            // We need to know if a dialog is closed so that we can send a cancel response. The dialog can be closed
            // either by a message closing it, in which case no response is required, or by being cancelled by the
            // user (via the standard button on the title bar or by using pressing ESC), in which case we must send
            // a cancel
            Closed += (sender, args) =>
            {

                // The closing callback runs before any response is published, whatever the reason
                // for the close.
                PromptClosing();
                // A response is sent if closed by say the title bar cancel
                if (!_closedByMessage) CreateDialogCancelled(DialogContainer.DialogMessage);
            };

            // Unlike the Closed handler, the title-bar close button always publishes a
            // cancellation, without checking _closedByMessage.
            TitleBar.Close += (sender, args) =>
            {
                PromptClosing();
                CreateDialogCancelled(DialogContainer.DialogMessage);
            };

            return this;
        }

        /// <summary>
        /// Like the DLP setup, except that a non-message close or a title-bar close publishes a
        /// rejection instead of a cancellation. A rejection also ends any nested dispatcher loop.
        /// </summary>
        public IObrabexDialog ConfigureForInformationDialog()
        {
            Closed += (sender, args) =>
            {
                PromptClosing();
                // A response is sent if closed by say the title bar rejection
                if (!_closedByMessage) CreateDialogRejected(DialogContainer.DialogMessage);
            };

            // A named method is used rather than a lambda, so that the download flows can later
            // detach this handler and attach it again.
            TitleBar.Close += InformationDialogTitleBarOnClose;

            return this;
        }

        /// <summary>
        /// Title-bar handler for information-style dialogs. It publishes a rejection for whatever
        /// message the container shows at that moment.
        /// </summary>
        private void InformationDialogTitleBarOnClose(object sender, RoutedEventArgs args)
        {
            PromptClosing();
            CreateDialogRejected(DialogContainer.DialogMessage);
        }

        /// <summary>
        /// Classification picker. On OK, the selected classification id is published, and cancel
        /// publishes a cancellation. No nested loop is started, so the call returns right after
        /// Show.
        /// </summary>
        public void AsClassificationSelection(DlpSecurityMessage securityMessage)
        {
            // A null message is ignored: nothing is built and the window stays hidden.
            if (securityMessage == null) return;

            DialogContainer
                .WithDialogMessage(securityMessage)
                .WithOkAction(message => ClassificationSelected(securityMessage))
                .WithCancelAction(message => CreateDialogCancelled(securityMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(securityMessage.InfoPanel)
                .WithClassification(securityMessage.DropDownItems)
                .Reload();
            
            Show();
        }

        /// <summary>
        /// Same as the classification picker, but the container also lists the matches. OK still
        /// publishes a drop-down response carrying the selected classification.
        /// </summary>
        public void AsClassificationAndMatches(DlpSecurityMessage securityMessage)
        {
            if (securityMessage == null) return;

            DialogContainer
                .WithDialogMessage(securityMessage)
                .WithOkAction(message => ClassificationAndMatchesSelected(securityMessage))
                .WithCancelAction(message => CreateDialogCancelled(securityMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(securityMessage.InfoPanel)
                .WithClassification(securityMessage.DropDownItems)
                .WithMatches(securityMessage.Matches)
                .Reload();
            
            Show();
        }

        /// <summary>
        /// Shows only the matches. OK publishes a confirmation that carries no selection.
        /// </summary>
        public void AsMatchesConfirmation(DlpSecurityMessage securityMessage)
        {
            if (securityMessage == null) return;

            DialogContainer
                .WithDialogMessage(securityMessage)
                .WithOkAction(message => MatchesConfirmation(securityMessage))
                .WithCancelAction(message => CreateDialogCancelled(securityMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(securityMessage.InfoPanel)
                .WithMatches(securityMessage.Matches)
                .Reload();

            Show();
        }

        /// <summary>
        /// Question dialog. OK publishes only when the answer passes the container's validation, so
        /// an invalid answer leaves the dialog open and sends nothing.
        /// </summary>
        public void AsQuestionAndAnswerConfirmation(DlpQuestionMessage questionMessage)
        {
            if (questionMessage == null) return;

            DialogContainer
                .WithDialogMessage(questionMessage)
                .WithOkAction(message => QuestionConfirmation(questionMessage))
                .WithCancelAction(message => CreateDialogCancelled(questionMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(questionMessage.InfoPanel)
                .WithQuestionAndAnswerControl(questionMessage.QuestionAnswerInfo)
                .Reload();
             
            Show();
        }

        /// <summary>
        /// Same question handling, with the matches shown above the question.
        /// </summary>
        public void AsQuestionAndMatchesConfirmation(DlpQuestionMessage questionMessage)
        {
            if (questionMessage == null) return;

            DialogContainer
                .WithDialogMessage(questionMessage)
                .WithOkAction(message => QuestionConfirmation(questionMessage))
                .WithCancelAction(message => CreateDialogCancelled(questionMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(questionMessage.InfoPanel)
                .WithMatches(questionMessage.Matches)
                .WithQuestionAndAnswerControl(questionMessage.QuestionAnswerInfo)
                .Reload();
            
            Show();
        }

        /// <summary>
        /// Tag picker. OK publishes the selected tag id, or null if none was chosen.
        /// </summary>
        public void AsTagsSelection(DlpTagRequestMessage tagRequestMessage)
        {
            if (tagRequestMessage == null) return;

            DialogContainer
                .WithDialogMessage(tagRequestMessage)
            .WithOkAction(message => TagRequestClassificationSelected(tagRequestMessage))
            .WithCancelAction(message => CreateDialogCancelled(tagRequestMessage))
              .WithConfiguredContainer()
                .WithOverviewControl(tagRequestMessage.InfoPanel)
                .WithTags(tagRequestMessage.DropDownItems)
                .Reload();
             
            
            Show();
        }

        /// <summary>
        /// Overload for tag requests. It shows the matches and publishes a tag-request confirmation
        /// on OK.
        /// </summary>
        public void AsMatchesConfirmation(DlpTagRequestMessage tagRequestMessage)
        {
            if (tagRequestMessage == null) return;

            DialogContainer
                .WithDialogMessage(tagRequestMessage)
                .WithOkAction(message => TagRequestMatchesConfirmation(tagRequestMessage))
                .WithCancelAction(message => CreateDialogCancelled(tagRequestMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(tagRequestMessage.InfoPanel)
                .WithMatches(tagRequestMessage.Matches)
                .Reload();

            Show();
        }

        /// <summary>
        /// Mechanism picker. OK publishes the selected mechanism id, or null.
        /// </summary>
        public void AsMechanismSelection(DlpMechanismMessage mechanismMessage)
        {
            if (mechanismMessage == null) return;

            DialogContainer
                .WithDialogMessage(mechanismMessage)
                .WithOkAction(message => MechanismSelected(mechanismMessage))
                .WithCancelAction(message => CreateDialogCancelled(mechanismMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(mechanismMessage.InfoPanel)
                .WithMechanism(mechanismMessage.DropDownItems)
                .Reload();
             
            Show();
        }
        
        /// <summary>
        /// Information dialog. OK publishes an information response, and cancel publishes a
        /// cancellation.
        /// </summary>
        public void AsInformation(DlpInformationMessage informationMessage)
        {
            if (informationMessage == null) return;

            DialogContainer
                .WithDialogMessage(informationMessage)
                .WithOkAction(message => CreateInformation(informationMessage))
                .WithCancelAction(message => CreateDialogCancelled(informationMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(informationMessage.InfoPanel)
                .Reload();
            
            Show();
        }
        
        /// <summary>
        /// The OK button of this error dialog publishes a cancellation, so the requester sees the
        /// error dismissal as a cancel. No nested loop is started.
        /// </summary>
        public void AsError(DlpErrorMessage errorMessage)
        {
            if (errorMessage == null) return;

            DialogContainer
                .WithDialogMessage(errorMessage)
                .WithOkAction(message =>
                {
                    CreateDialogCancelled(errorMessage);
                })
                .WithConfiguredContainer()
                .WithOverviewControl(errorMessage.InfoPanel)
                .WithVersion(errorMessage.Version)
                .Reload();

            Show();
        }
        
        /// <summary>
        /// Error display that blocks its caller. Confirming publishes an error response and exits
        /// the nested loop started at the end of this method.
        /// </summary>
        public void AsError(GeneralDisplayErrorMessage generalDisplayErrorMessage)
        {
            if(generalDisplayErrorMessage == null) return;

            DialogContainer
                .WithDialogMessage(generalDisplayErrorMessage)
                .WithConfirmAction(message => CreateDialogError(generalDisplayErrorMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(generalDisplayErrorMessage.InfoPanel)
                .WithVersion(generalDisplayErrorMessage.Version)
                .Reload();

            Show();
            
            // The shown callback runs after Show and before the blocking loop begins, because no
            // code here runs again until the loop ends.
            PromptShown();
            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }
        
        /// <summary>
        /// Replaces the current content with an LFT error without showing the window again. Invoke
        /// marshals the call onto the dialog's thread, so other threads may call it.
        /// </summary>
        public void AsLftError(LftErrorMessage generalDisplayErrorMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (generalDisplayErrorMessage != null)
                    DialogContainer
                        .WithDialogMessage(generalDisplayErrorMessage)
                        .WithConfirmAction(message => CreateDialogRejected(DialogContainer.DialogMessage))
                        .WithConfiguredContainer()
                        .WithOverviewControl(generalDisplayErrorMessage.InfoPanel)
                        .WithVersion(generalDisplayErrorMessage.Version)
                        .Reload();
            });
        }

        /// <summary>
        /// Confirm or reject dialog that blocks its caller. Both buttons publish a response and end
        /// the loop, since CreateConfirmation and CreateDialogRejected both call ExitAllFrames.
        /// </summary>
        public void AsConfirmation(GeneralDisplayMessage generalDisplayMessage)
        {
            if(generalDisplayMessage == null) return;

            DialogContainer
                .WithDialogMessage(generalDisplayMessage)
                .WithConfirmAction(message => CreateConfirmation(generalDisplayMessage))
                .WithRejectAction(message => CreateDialogRejected(generalDisplayMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(generalDisplayMessage.InfoPanel)
                .Reload();

            Show();
            
            PromptShown();
            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }
        
        /// <summary>
        /// Connection warning that blocks its caller. OK publishes the response and exits the loop.
        /// </summary>
        public void AsRbpConnectionWarning(RbpConnectionWarningMessage rbpConnectionWarningMessage)
        {
            if (rbpConnectionWarningMessage == null) return;

            DialogContainer
                .WithDialogMessage(rbpConnectionWarningMessage)
                .WithOkAction(message => RbpWarningConfirmation(rbpConnectionWarningMessage))
                .WithCancelAction(message =>
                {
                    CreateDialogCancelled(rbpConnectionWarningMessage);
                    // CreateDialogCancelled does not exit dispatcher frames, so the exit is added
                    // here. Without it, the caller would stay blocked after a cancel.
                    Dispatcher.ExitAllFrames();
                })
                .WithConfiguredContainer()
                .WithOverviewControl(rbpConnectionWarningMessage.InfoPanel);

            // The suppression checkbox is added only when the message asks for it. The builder is
            // still unfinished when this runs, and is reloaded on the next line.
            if (rbpConnectionWarningMessage.ShowSuppressCheckbox) DialogContainer.WithSuppression();
            
            DialogContainer.Reload();

            Show();
            
            PromptShown();

            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }

        /// <summary>
        /// Date-range restriction dialog that blocks its caller. Confirming publishes the
        /// container's start and end times, and rejecting publishes a rejection; both end the loop.
        /// </summary>
        public void AsMessageRestriction(MessageRestrictionsMessage messageRestrictionsMessage)
        {
            if (messageRestrictionsMessage == null) return;

            DialogContainer
                .WithDialogMessage(messageRestrictionsMessage)
                .WithConfirmAction(message => CreateMessageRestrictionsConfirmation(messageRestrictionsMessage))
                .WithRejectAction(message => CreateDialogRejected(messageRestrictionsMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(messageRestrictionsMessage.InfoPanel)
                .WithMessageRestriction(messageRestrictionsMessage.NotBeforeUtc, messageRestrictionsMessage.NotAfterUtc)
                .Reload();

            Show();
            
            PromptShown();

            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }
        
        /// <summary>
        /// Send-validation dialog that blocks its caller. Both buttons publish a response and end
        /// the nested loop.
        /// </summary>
        public void AsMessageValidation(SendValidationMessage sendValidationMessage)
        {
            if(sendValidationMessage == null) return;

            DialogContainer
                .WithDialogMessage(sendValidationMessage)
                .WithConfirmAction(message => CreateSendValidation(sendValidationMessage))
                .WithRejectAction(message => CreateDialogRejected(sendValidationMessage))
                .WithConfiguredContainer()
                .WithOverviewControl(sendValidationMessage.InfoPanel)
                .WithValidation(sendValidationMessage)
                .Reload();

            Show();
            
            PromptShown();
            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }

        /// <summary>
        /// Starts the download view and blocks in a nested loop until a rejection path calls
        /// ExitAllFrames.
        /// </summary>
        public void AsLftDownload(LftDownloadMessage lftMessage)
        {
            if (lftMessage == null) return;
            // The information close handler is swapped for TitleBar_Close. Closing from the title
            // bar then pauses the download and asks for confirmation instead of rejecting.
            TitleBar.Close -= InformationDialogTitleBarOnClose;
            TitleBar.Close += TitleBar_Close;
            DialogContainer
            .WithDialogMessage(lftMessage)
            .WithConfiguredContainer()
            .WithOverviewControl(lftMessage.InfoPanel)
            .WithRejectAction(_ =>
            {
                // The download is paused before the cancel confirmation appears. A pause is
                // published for the download's correlation id, which the resume or cancel choice
                // refers to as well.
                _mediator.Publish(new LftPauseMessage { CorrelationId = lftMessage.CorrelationId });
                LftConfirmCancel(lftMessage.CancelMessage);
            })
                
            .Reload();

            Show();
            
            PromptShown();
            //Create a message loop to enable commands to work without hanging user experience
            Dispatcher.Run();
        }

        /// <summary>
        /// Runs only while the container shows a download message. In other states, clicking close
        /// does nothing through this handler.
        /// </summary>
        private void TitleBar_Close(object sender, RoutedEventArgs args)
        {
           
                if((DialogContainer.DialogMessage as LftDownloadMessage) != null)
                {
                // The correlation id comes from the message currently shown, so that it matches
                // the download the user is looking at.
                _mediator.Publish(new LftPauseMessage { CorrelationId = DialogContainer.DialogMessage.CorrelationId });
                LftConfirmCancel((DialogContainer.DialogMessage as LftDownloadMessage).CancelMessage);
                }

        }

        /// <summary>
        /// Switches to the completed view and restores the information close handler, so closing
        /// now publishes a rejection. Runs through Invoke so that callers on other threads can use
        /// it.
        /// </summary>
        public void AsLftCompleted(LftDownloadCompletedMessage lftMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Detaching before attaching keeps only one close handler on the title bar after
                // this switch.
                TitleBar.Close -= TitleBar_Close;
                TitleBar.Close += InformationDialogTitleBarOnClose;

                DialogContainer
                .WithDialogMessage(lftMessage)
                .WithConfiguredContainer()
                .WithOverviewControl(lftMessage.InfoPanel)
                .WithOpenFile(lftMessage)
                .WithRejectAction(message => CreateDialogRejected(DialogContainer.DialogMessage))
                .Reload();

                // Show is called again so the dialog is visible, even if it was hidden while the
                // download ran.
                Show();
            });
        }

        /// <summary>
        /// Refreshes progress for a running download on the dialog's thread. A null message leaves
        /// the current view unchanged.
        /// </summary>
        public void UpdateLftDownload(LftDownloadMessage lftMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (lftMessage != null)
                    DialogContainer
                        .WithDialogMessage(lftMessage)
                        .WithConfiguredContainer()
                        .WithOverviewControl(lftMessage.InfoPanel)
                        .WithConfirmAction(_ =>
                        {
                            // Continue in background: a background message is published, followed
                            // by a rejection. The rejection ends the nested loop, so the blocking
                            // AsLftDownload returns.
                            _mediator.Publish(new LftDownloadInBackgroundMessage
                            { CorrelationId = lftMessage.CorrelationId });
                            CreateDialogRejected(DialogContainer.DialogMessage);
                        })
                        .WithRejectAction(_ =>
                        {
                            // As in AsLftDownload, the download is paused first, and the user then
                            // chooses between resuming and cancelling.
                            _mediator.Publish(new LftPauseMessage
                            { CorrelationId = lftMessage.CorrelationId });
                            LftConfirmCancel(lftMessage.CancelMessage);
                        })
                        .Reload();
            });
        }

        /// <summary>
        /// Shows the confirmation for cancelling a download. Confirm publishes a resume only, and
        /// the loop keeps running. Reject publishes the cancel and a rejection, which ends the
        /// loop.
        /// </summary>
        public void LftConfirmCancel(LftDownloadCancelMessage lftMessage)
        {
            this.Dispatcher.Invoke(() =>
            {
                // No null check is done on lftMessage. Its InfoPanel and CorrelationId are read
                // when the container is built.
                DialogContainer
                .WithDialogMessage(lftMessage)
                .WithConfiguredContainer()
                .WithOverviewControl(lftMessage.InfoPanel)
                .WithConfirmAction(_ => _mediator.Publish(new LftResumeMessage { CorrelationId = lftMessage.CorrelationId }))
                .WithRejectAction(_ => 
                { 
                    // The cancel is published before the rejection. The rejection then calls
                    // ExitAllFrames and unblocks AsLftDownload.
                    _mediator.Publish(new LftCancelMessage { CorrelationId = lftMessage.CorrelationId });
                    CreateDialogRejected(DialogContainer.DialogMessage);
                })
                .Reload();
            });
        }

        /// <summary>
        /// Closes the window. The flag is set before Close, so the Closed handlers read it and skip
        /// the cancel or reject response for closes caused by a message.
        /// </summary>
        public void CloseDialog(bool closedByMessage = true)
        {
            _closedByMessage = closedByMessage;
            Close();
        }

        /// <summary>
        /// Method form of the WPF IsVisible property, so the value is available through
        /// IObrabexDialog.
        /// </summary>
        public bool IsVisible()
        {
            return base.IsVisible;
        }

        /// <summary>
        /// Centres the dialog over its owner once layout has given it a size.
        /// </summary>
        private void ObrabexDialog_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtils.CenterInOwner(this, _ownerWindow);
        }

        #region SendConfirmationResponses

        /// <summary>
        /// Each of these helpers builds a response and publishes it. With no mediator, which is the
        /// case for the parameterless constructor, nothing is sent.
        /// </summary>
        public void TagRequestMatchesConfirmation(DlpTagRequestMessage tagRequestMessage)
        {
            _mediator?.Publish(CreateTagRequestMatchesConfirmationResponse(tagRequestMessage));
        }

        public void MatchesConfirmation(DlpSecurityMessage dlpSecurityMessage)
        {
            _mediator?.Publish(CreateSecurityConfirmationResponse(dlpSecurityMessage));
        }
        /// <summary>
        /// Publishes the same drop-down response as ClassificationSelected. Only the classification
        /// choice is sent, not the matches.
        /// </summary>
        public void ClassificationAndMatchesSelected(DlpSecurityMessage dlpSecurityMessage)
        {
            _mediator?.Publish(CreateSecurityDropDownResponse(dlpSecurityMessage));
        }

        public void ClassificationSelected(DlpSecurityMessage dlpSecurityMessage)
        {
            _mediator?.Publish(CreateSecurityDropDownResponse(dlpSecurityMessage));
        }

        public void TagRequestClassificationSelected(DlpTagRequestMessage tagRequestMessage)
        {
            _mediator?.Publish(CreateTagRequestDropDownResponse(tagRequestMessage));
        }

        /// <summary>
        /// Invalid answers return before anything is published, and the dialog stays as it is.
        /// </summary>
        public void QuestionConfirmation(DlpQuestionMessage questionMessage)
        {
            if (!DialogContainer.IsAnswerValid()) return;

            _mediator?.Publish(CreateQuestionResponse(questionMessage));
        }

        public void CreateInformation(DlpInformationMessage dlpInformationMessage)
        {
            _mediator?.Publish(CreateInformationResponse(dlpInformationMessage));
        }

        /// <summary>
        /// Helpers that are used by the blocking As* methods also exit all dispatcher frames. This
        /// returns control to the code that called Dispatcher.Run.
        /// </summary>
        public void CreateConfirmation(GeneralDisplayMessage generalDisplayMessage)
        {
            _mediator?.Publish(CreateConfirmationResponse(generalDisplayMessage));
            Dispatcher.ExitAllFrames();
        }

        /// <summary>
        /// Publishes the chosen date range, then unblocks the caller.
        /// </summary>
        public void CreateMessageRestrictionsConfirmation(MessageRestrictionsMessage messageRestrictionsMessage)
        {
            _mediator?.Publish(CreateMessageRestrictionsResponse(messageRestrictionsMessage));
            Dispatcher.ExitAllFrames();
        }

        public void CreateSendValidation(SendValidationMessage sendValidationMessage)
        {
            _mediator?.Publish(CreateSendValidationResponse(sendValidationMessage));
            Dispatcher.ExitAllFrames();
        }

        /// <summary>
        /// Publishes the selected mechanism. No frames are exited, because the mechanism dialog
        /// never starts a nested loop.
        /// </summary>
        public void MechanismSelected(DlpMechanismMessage dlpMechanismMessage)
        {
            _mediator?.Publish(CreateMechanismResponse(dlpMechanismMessage));
        }

        /// <summary>
        /// Publishes the warning response together with the suppression choice, then unblocks the
        /// caller.
        /// </summary>
        public void RbpWarningConfirmation(RbpConnectionWarningMessage rbpConnectionWarningMessage)
        {
            _mediator?.Publish(CreateRbpConnectionWarningResponse(rbpConnectionWarningMessage));
            Dispatcher.ExitAllFrames();
        }
        #endregion

        #region DialogClosingResponses
        /// <summary>
        /// Publishes the error response, then ends the nested loop started by AsError.
        /// </summary>
        private void CreateDialogError(GeneralDisplayErrorMessage generalDisplayErrorMessage)
        {
            _mediator?.Publish(CreateDialogErrorResponse(generalDisplayErrorMessage));
            Dispatcher.ExitAllFrames();
        }

        /// <summary>
        /// Ends every nested dispatcher loop, not only the innermost one. It is the shared exit for
        /// the title-bar close, the LFT flows and the reject buttons.
        /// </summary>
        public void CreateDialogRejected(DialogMessage dialogMessage)
        {
            _mediator?.Publish(CreateDialogRejectResponse(dialogMessage));
            Dispatcher.ExitAllFrames();
        }

        /// <summary>
        /// Publishes a cancellation only. Callers that block in a nested loop must exit the frames
        /// themselves, as the connection-warning cancel does.
        /// </summary>
        public void CreateDialogCancelled(DialogMessage dialogMessage)
        {
            _mediator?.Publish(CreateDialogCancelledResponse(dialogMessage));
        }

       
        /// <summary>
        /// Command handler for links in the dialog content. Only absolute http, https and mailto
        /// addresses are passed on to the shell.
        /// </summary>
        private void OpenHyperlink(object sender, ExecutedRoutedEventArgs e)
        {
            // A missing parameter becomes null, which TryCreate rejects, so the method returns
            // without doing anything.
            var link = e.Parameter?.ToString();
            if (!Uri.TryCreate(link, UriKind.Absolute, out var uri)) return;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeMailto) return;

            // Process.Start with a URI string asks the shell to open it with the default handler
            // for that scheme.
            Process.Start(uri.AbsoluteUri);

           
        }
        #endregion
        #region Response Builders

        /// <summary>
        /// Each builder wraps the source message so the requester can match the response. Some
        /// builders also add values read from the container.
        /// </summary>
        private ErrorResponse CreateDialogErrorResponse(DialogMessage dlpMessage)
        {
            return new ErrorResponse(dlpMessage);
        }

        private RejectResponse CreateDialogRejectResponse(DialogMessage dlpMessage)
        {
            return new RejectResponse(dlpMessage);
        }

        private DlpCancelledMessage CreateDialogCancelledResponse(DialogMessage dialogMessage)
        {
            return new DlpCancelledMessage(dialogMessage);
        }

        private SecurityConfirmationResponse CreateSecurityConfirmationResponse(DlpSecurityMessage dlpSecurityMessage)
        {
            return new SecurityConfirmationResponse(dlpSecurityMessage);
        }

        /// <summary>
        /// SelectedItemId is null when no classification result exists.
        /// </summary>
        private SecurityDropDownResponse CreateSecurityDropDownResponse(DlpSecurityMessage dlpSecurityMessage)
        {
            var result = DialogContainer.GetClassificationResult();
            return new SecurityDropDownResponse(dlpSecurityMessage) { SelectedItemId = result?.Id };
        }

        private TagRequestDropDownResponse CreateTagRequestDropDownResponse(DlpTagRequestMessage tagRequestMessage)
        {
            var result = DialogContainer.GetTagResult();
            return new TagRequestDropDownResponse(tagRequestMessage) { SelectedItemId = result?.Id };
        }

        private TagRequestMatchesConfirmationResponse CreateTagRequestMatchesConfirmationResponse(DlpTagRequestMessage tagRequestMessage)
        {
            return new TagRequestMatchesConfirmationResponse(tagRequestMessage);
        }

        /// <summary>
        /// The result is read without a null check, so the question control must have been
        /// configured. IncludeQuestion is true only when the user could edit the question.
        /// </summary>
        private QuestionResponse CreateQuestionResponse(DlpQuestionMessage questionMessage)
        {
            var result = DialogContainer.GetQuestionResult();
            return new QuestionResponse(questionMessage)
            {
                Answer = result.Answer,
                IncludeQuestion = !result.IsQuestionReadOnly,
                Question = result.Question,
                RequestTag = questionMessage.RequestTag
            };
        }

        /// <summary>
        /// SelectedItemId is null when no mechanism was chosen.
        /// </summary>
        private MechanismResponse CreateMechanismResponse(DlpMechanismMessage dlpMechanismMessage)
        {
            var result = DialogContainer.GetMechanismResult();
            return new MechanismResponse(dlpMechanismMessage) { SelectedItemId = result?.Id };
        }

        /// <summary>
        /// Both times are read from the container at the moment the user confirms.
        /// </summary>
        private MessageRestrictionsResponse CreateMessageRestrictionsResponse(MessageRestrictionsMessage messageRestrictionsMessage)
        {
            return new MessageRestrictionsResponse(messageRestrictionsMessage)
            {
                NotAfterUtc = DialogContainer.NotAfterUtc(),
                NotBeforeUtc = DialogContainer.NotBeforeUtc()
            };
        }

        private SendValidationResponse CreateSendValidationResponse(SendValidationMessage sendValidationMessage)
        {
            return new SendValidationResponse(sendValidationMessage);
        }

        private ConfirmResponse CreateConfirmationResponse(GeneralDisplayMessage generalDisplayMessage)
        {
            return new ConfirmResponse(generalDisplayMessage);
        }
        
        private InformationResponse CreateInformationResponse(DlpInformationMessage informationMessage)
        {
            return new InformationResponse(informationMessage);
        }

        /// <summary>
        /// Uses a builder chain instead of a constructor. The correlation id comes from the source
        /// message, and the suppression flag comes from the checkbox.
        /// </summary>
        private RbpConnectionWarningResponse CreateRbpConnectionWarningResponse(RbpConnectionWarningMessage rbpConnectionWarningMessage)
        {
            return RbpConnectionWarningResponseBuilder.Create()
                .WithCommonBuilder(DialogCommonResponseBuilder.Create().WithCorrelationId(rbpConnectionWarningMessage.CorrelationId))
                .WithRbpSuppression(DialogContainer.ShouldSuppressResult())
                .WithSourceMessage(rbpConnectionWarningMessage)
                .Build();
        }
        #endregion

        #region Branding
        /// <summary>
        /// Static, so the last chosen skin is shared by every dialog instance in the process.
        /// </summary>
        private static Skin SelectedSkin { get; set; } = Skin.Light;

        /// <summary>
        /// Picks Dark when the theme read from the registry is Dark. Every other value maps to
        /// Light.
        /// </summary>
        public void ConfigureBrandingFromRegistry()
        {
            // A new settings object is created on each call, so the registry value is read fresh
            // for each dialog.
            var _officeSettings = new OfficeSettings();
            ChangeSkin(_officeSettings.OutlookThemeRegistry() == OutlookTheme.Dark ? Skin.Dark : Skin.Light);
        }

        /// <summary>
        /// Applies a Skin to the Application Resources
        /// </summary>
        /// <param name="newSkin">New Skin to be selected</param>
        private void ChangeSkin(Skin newSkin)
        {
            // Keep track of the selected skin
            SelectedSkin = newSkin;

            //refresh the skin resources to the current resource dictionary
            this.Resources.Clear();
            // Both the window's own entries and the merged dictionaries are cleared, leaving only
            // the two dictionaries added for the chosen skin.
            this.Resources.MergedDictionaries.Clear();


            // The enum has only Dark and Light, so one of the two cases always runs.
            switch (SelectedSkin)
            {
                case Skin.Dark:
                    {
                        // Loads the dark control styles and the matching logo.
                        ApplyDarkskin();
                        break;
                    }
                case Skin.Light:
                    {
                        // Loads the light control styles and the matching logo.
                        ApplyLightSkin();
                        break;
                    }
            }
        }

        /// <summary>
        /// Resource Dictionary used to apply Light Theme
        /// </summary>
        private void ApplyLightSkin()
        {
            // Control styles are added before the logo dictionary.
            AddResourceDictionary(new Uri(
                "pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Light/ControlsLight.xaml",
                UriKind.Absolute));
            // The logo dictionary is merged after the control styles. Merged dictionaries added
            // later win lookups over earlier ones for the same key.
            AddResourceDictionary(new Uri(
                "pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Icons/ObrabexLogoLight.xaml",
                UriKind.Absolute));
        }

        /// <summary>
        /// Resource Dictionary used to apply Dark Theme
        /// </summary>
        private void ApplyDarkskin()
        {
            // Dark control styles, merged first.
            AddResourceDictionary(new Uri(
                "pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Dark/ControlsDark.xaml",
                UriKind.Absolute));
            // Dark logo resources, merged after the styles.
            AddResourceDictionary(new Uri(
                "pack://application:,,,/Obrabex.ControlLibraries.Branding;component/Resources/Icons/ObrabexLogoDark.xaml",
                UriKind.Absolute));
        }

        /// <summary>
        /// Add resources dictionary from requested URI to Window Resources collection
        /// </summary>
        /// <param name="src">Requested resource location</param>
        private void AddResourceDictionary(Uri src)
        {
            // Setting Source loads the dictionary at once. A missing resource would therefore
            // throw here, during construction.
            this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = src });
        }

        /// <summary>
        /// The two skins that ChangeSkin can apply.
        /// </summary>
        private enum Skin
        {
            /// <summary>
            /// Chosen when the registry theme is dark.
            /// </summary>
            Dark,
            /// <summary>
            /// Default skin, also used for every non-dark theme.
            /// </summary>
            Light
        }
        #endregion
    }
}
