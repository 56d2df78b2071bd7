/*
 * Declares the dialog service that shows each kind of modal prompt: classification, send
 * confirmation, DLP matches, encryption, error, message restrictions, password question, mechanism
 * choice and warning. Each call takes the dialog's input data and an IDialogResults handler typed
 * to the answer the dialog produces. SetActiveWindow chooses the owner for later dialogs,
 * DialogWindow exposes the handle of the dialog being shown, and CloseDialog dismisses it from
 * outside.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using System;

namespace Obrabex.ControlLibraries.ViewHost.Services
{
    public interface IShowAsDialog
    {
        /// <summary>
        /// In ObrabexView this is IntPtr.Zero whenever no dialog is open.
        /// </summary>
        IntPtr DialogWindow { get; }

        void ClassificationDialog(IClassificationData classificationData, IDialogResults<Classification> handler);

        void CloseDialog();

        void ConfirmSend(IConfirmSendData confirmSends, IDialogResults<bool> confirmSendResults);

        void DlpMatchesConfirmationDialog(IDlpMatchesData dlpMatchesData, IDialogResults<Classification> handler);

        /// <summary>
        /// Same as the overload above, but confirmText becomes the OK button text for this one
        /// dialog.
        /// </summary>
        void DlpMatchesConfirmationDialog(IDlpMatchesData dlpMatchesData, string confirmText, IDialogResults<Classification> handler);

        void DlpMatchesNotifyDialog(IDlpMatchesData dlpMatchesData, IDialogResults<Classification> handler);

        void EncryptionPrompt(IEncryptionData classificationData, IDialogResults<Classification> handler);

        void ErrorDialog(IErrorDialogData errorHandlerData, IDialogResults<object> handler);

        void MessageRestrictions(IMessageRestrictionsData messageRestrictionsData, IDialogResults<MessageRestriction> handler);

        void MlaPassword(IMlaPasswordData mlaPasswordData, IDialogResults<QuestionAndAnswer> handler);

        void SelectDemMechanism(IMechanismData mechanismData, IDialogResults<Mechanism> handler);

        /// <summary>
        /// Takes effect only for dialogs opened after the call.
        /// </summary>
        void SetActiveWindow(IntPtr windowHandle);

        void WarningDialog(IInformationControlData WarningData, IDialogResults<bool> handler);

        /// <summary>
        /// confirmText becomes the OK button text for this one dialog.
        /// </summary>
        void WarningDialog(IInformationControlData WarningData, IDialogResults<bool> handler, string confirmationText);
    }
}
