/*
 * Records the outcome of the confirm send dialog: either button stores the bool it passes into
 * Result and then closes the dialog through the host given at construction.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// Dialog results for the confirm send dialog.
    /// </summary>
    public class ConfirmSendHandler : IDialogResults<bool>
    {
        private readonly IShowAsDialog _dialogHost;
        public bool SendValidated { get; set; }
        public ConfirmSendHandler(IShowAsDialog dialogHost)
        {
            _dialogHost = dialogHost;
        }
        public void OkClick(bool result)
        {
            Result = result;
            _dialogHost.CloseDialog();
        }
        /// <summary>
        /// Reads false until OkClick or CancelClick runs.
        /// </summary>
        public bool Result { get; set; } = false;

        public void CancelClick(bool result)
        {
            Result = result;
            _dialogHost.CloseDialog();
        }
    }
}
