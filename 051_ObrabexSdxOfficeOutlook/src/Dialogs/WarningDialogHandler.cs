using System;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Handler class for use in a warning dialog.
	/// </summary>
    internal class WarningDialogHandler : IDialogResults<bool>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly Action<bool> _okAction;

        #region Constructor

        public WarningDialogHandler(IShowAsDialog dialogHost, Action<bool> okAction = null)
        {
            _dialogHost = dialogHost;
            _okAction = okAction;
        }

        #endregion

        #region Methods

        public void CancelClick(bool result)
        {
            _dialogHost.CloseDialog();
        }

        /// <summary>
        /// Always passes true, whatever result the view supplies. The action is optional and
        /// is skipped when null.
        /// </summary>
        public void OkClick(bool result)
        {
            _okAction?.Invoke(true);
            _dialogHost.CloseDialog();
        }

        #endregion
    }
}
