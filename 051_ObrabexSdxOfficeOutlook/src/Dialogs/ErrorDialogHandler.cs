/*
 * Result handler for the error dialog. OK and Cancel both just close the host dialog and ignore
 * their argument, so the dialog reports nothing back to the code that opened it.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Handler class for use in an error dialog.
	/// </summary>
    internal class ErrorDialogHandler : IDialogResults<object>
    {
        private readonly IShowAsDialog _dialogHost;

        #region Constructor

        public ErrorDialogHandler(IShowAsDialog dialogHost)
        {
            _dialogHost = dialogHost;
        }

        #endregion

        #region Methods

        public void CancelClick(object result)
        {
            _dialogHost.CloseDialog();
        }

        public void OkClick(object result)
        {
            _dialogHost.CloseDialog();
        }

        #endregion
    }
}
