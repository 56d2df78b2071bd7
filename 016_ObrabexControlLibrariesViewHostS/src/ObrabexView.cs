/*
 * Implements IShowAsDialog by building, for each request, a view model from a factory-chosen
 * configuration, the matching dialog control, the input data and the result handler. Each request
 * wraps that view model in a new ObrabexDialog and shows it modally. Assigning the OpenDialog
 * property hooks SourceInitialized so DialogWindow receives the new window's handle, and, when
 * ActiveWindow is set, it makes that window the owner and centres the dialog over it. Every show
 * method blocks until the dialog closes, then resets DialogWindow to IntPtr.Zero.
 */
using Obrabex.ControlLibraries.ViewHost.ViewModels;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Views;
using System;
using System.Linq;

namespace Obrabex.ControlLibraries.ViewHost.Services
{
    public sealed class ObrabexView : IShowAsDialog
    {
        /// <summary>
        /// Returns the IConfigureHost for a DialogConfigurations value; the confirm-text overloads
        /// change OkText on the returned object and restore it afterwards.
        /// </summary>
        private readonly IConfigurationFactory _configurationFactory;
        /// <summary>
        /// Holds the most recently assigned dialog even after it closes, so CloseDialog and the
        /// SourceInitialized handler act on that one.
        /// </summary>
        private ObrabexDialog _obrabexDialog;

        public ObrabexView(IConfigurationFactory configurationFactory)
        {
            _configurationFactory = configurationFactory;
        }

        /// <summary>
        /// Native handle of the window that new dialogs are owned by and centred over; IntPtr.Zero
        /// means no owner.
        /// </summary>
        public IntPtr ActiveWindow { get; set; }

        public IntPtr DialogWindow { get; set; }

        private ObrabexDialog OpenDialog
        {
            get => _obrabexDialog;

            set
            {
                _obrabexDialog = value;

                // Subscribing before ShowDialog is called means the handler is attached when the
                // native window gets created.
                _obrabexDialog.SourceInitialized += _obrabexDialog_SourceInitialized;

                if (ActiveWindow != IntPtr.Zero)
                {
                    // WindowInteropHelper sets the owner from a raw Win32 handle, so the owner can
                    // be a window that WPF did not create; the helper object is not kept.
                    System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(_obrabexDialog)
                    {
                        Owner = ActiveWindow
                    };

                    CenterWindow.CenterInOwner(_obrabexDialog, ActiveWindow);
                }
            }
        }

        void IShowAsDialog.ClassificationDialog(IClassificationData classificationData, IDialogResults<Classification> handler)
        {
            // Every show method follows this pattern: configuration plus control plus data plus
            // handler go into a view model, that view model goes into a fresh dialog, and the
            // dialog is shown modally.
            OpenDialog = new ObrabexDialog(new ObrabexClassificationDialogViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.Classification), new ClassificationDialog(classificationData), handler));
            ShowDialog();
        }

        void IShowAsDialog.CloseDialog()
        {
            // Closing makes the blocked ShowDialog call in the show method return.
            OpenDialog.Close();
            DialogWindow = IntPtr.Zero;
        }

        void IShowAsDialog.ConfirmSend(IConfirmSendData confirmSendData, IDialogResults<bool> confirmSendResults)
        {
            OpenDialog = new ObrabexDialog(new ObrabexConfirmSendViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.ConfirmSend), new ConfirmSend(confirmSendData), confirmSendResults));
            ShowDialog();
        }

        void IShowAsDialog.DlpMatchesConfirmationDialog(IDlpMatchesData dlpMatchesData, IDialogResults<Classification> handler)
        {
            OpenDialog = new ObrabexDialog(new DlpMatchesDialogViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.DlpConfirm), new DlpMatchesDialog(dlpMatchesData), dlpMatchesData, handler));
            ShowDialog();
        }

        void IShowAsDialog.DlpMatchesConfirmationDialog(IDlpMatchesData dlpMatchesData, string confirmText, IDialogResults<Classification> handler)
        {
            IConfigureHost configureHost;
            // For example, data with one match and no classifications uses DlpConfirm, while data
            // with empty Matches and Classifications uses DlpListConfirm.
            if (dlpMatchesData.Matches.Any() || dlpMatchesData.Classifications.Any())
            {
                configureHost = _configurationFactory.SelectConfiguration(DialogConfigurations.DlpConfirm);
            }
            else
            {
                configureHost = _configurationFactory.SelectConfiguration(DialogConfigurations.DlpListConfirm);
            }

            // The configuration object returned by the factory is changed in place, so the custom
            // OK text is put back once the dialog closes.
            var previousOkText = configureHost.OkText;
            configureHost.OkText = confirmText;
            OpenDialog = new ObrabexDialog(new DlpMatchesDialogViewModel(
                configureHost,
                new DlpMatchesDialog(dlpMatchesData),
                dlpMatchesData,
                handler));
            // ShowDialog blocks, so the restore on the next line runs only after the user has
            // closed the dialog.
            ShowDialog();
            configureHost.OkText = previousOkText;
        }

        void IShowAsDialog.DlpMatchesNotifyDialog(IDlpMatchesData dlpMatchesData, IDialogResults<Classification> handler)
        {
            OpenDialog = new ObrabexDialog(new DlpMatchesDialogViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.DlpNotify), new DlpMatchesDialog(dlpMatchesData), dlpMatchesData, handler));
            ShowDialog();
        }

        void IShowAsDialog.EncryptionPrompt(IEncryptionData encryptionData, IDialogResults<Classification> dialogResult)
        {
            OpenDialog = new ObrabexDialog(new ObrabexEncryptionPromptViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.Encryption), new EncryptionPrompt(encryptionData), dialogResult));
            ShowDialog();
        }

        void IShowAsDialog.ErrorDialog(IErrorDialogData errorDialogData, IDialogResults<object> handler)
        {
            OpenDialog = new ObrabexDialog(new ErrorDialogViewModel(
                _configurationFactory.SelectConfiguration(DialogConfigurations.Error),
                new ErrorDialog(errorDialogData.InfoPanelData), errorDialogData, handler));
            ShowDialog();
        }

        void IShowAsDialog.MessageRestrictions(IMessageRestrictionsData messageRestrictionsData, IDialogResults<MessageRestriction> handler)
        {
            OpenDialog = new ObrabexDialog(new MessageRestrictionsViewModel(
                _configurationFactory.SelectConfiguration(DialogConfigurations.MessageRestrictions),
                new MessageRestrictionsControl(messageRestrictionsData.InfoPanelData),
                messageRestrictionsData, handler));
            ShowDialog();
        }

        void IShowAsDialog.MlaPassword(IMlaPasswordData mlaPasswordData, IDialogResults<QuestionAndAnswer> handler)
        {
            OpenDialog = new ObrabexDialog(new MlaPasswordViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.MlaPassword),
                new MlaPassword(mlaPasswordData),
                mlaPasswordData, handler));
            ShowDialog();
        }

        void IShowAsDialog.SelectDemMechanism(IMechanismData mechanismData, IDialogResults<Mechanism> handler)
        {
            OpenDialog = new ObrabexDialog(new SelectMechanismViewModel(
                _configurationFactory.SelectConfiguration(DialogConfigurations.Mechanisms),
                new SelectDemMechanism(mechanismData), handler));
            ShowDialog();
        }

        /// <summary>
        /// Stores the handle only; the OpenDialog setter reads it when the next dialog is created.
        /// </summary>
        void IShowAsDialog.SetActiveWindow(IntPtr windowHandle) => ActiveWindow = windowHandle;

        void IShowAsDialog.WarningDialog(IInformationControlData warningDialogData, IDialogResults<bool> handler)
        {
            OpenDialog = new ObrabexDialog(new ObrabexWarningDialogViewModel(_configurationFactory.SelectConfiguration(DialogConfigurations.Warning),
                new ErrorDialog(warningDialogData),
                warningDialogData, handler));
            ShowDialog();
        }

        void IShowAsDialog.WarningDialog(IInformationControlData warningDialogData, IDialogResults<bool> handler, string confirmText)
        {
            // Same configuration object as the plain warning overload, so its OkText is restored
            // after the dialog closes.
            var configHost = _configurationFactory.SelectConfiguration(DialogConfigurations.Warning);
            var previousOkText = configHost.OkText;
            configHost.OkText = confirmText;
            OpenDialog = new ObrabexDialog(new ObrabexWarningDialogViewModel(
                configHost,
                new ErrorDialog(warningDialogData),
                warningDialogData, handler));
            ShowDialog();
            configHost.OkText = previousOkText;
        }

        /// <summary>
        /// Reads _obrabexDialog rather than sender, so it records the handle of whichever dialog is
        /// current when the event fires.
        /// </summary>
        private void _obrabexDialog_SourceInitialized(object sender, EventArgs e)
        {
            // By SourceInitialized the Win32 window exists, so Handle is non-zero here.
            System.Windows.Interop.WindowInteropHelper windowHandle = new System.Windows.Interop.WindowInteropHelper(_obrabexDialog);
            DialogWindow = windowHandle.Handle;
        }

        private void ShowDialog()
        {
            // Blocks until the dialog closes, whether by the user or through CloseDialog, and only
            // then clears the stored handle.
            OpenDialog.ShowDialog();
            DialogWindow = IntPtr.Zero;
        }
    }
}
