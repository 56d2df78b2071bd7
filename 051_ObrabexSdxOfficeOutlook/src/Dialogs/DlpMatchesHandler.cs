/*
 * Two result handlers for the DLP match dialogs that differ only in what their optional OK
 * callback receives: nothing, or the classification the user picked. OK runs the callback, when
 * one was given, before closing the dialog; Cancel only closes it. Callers therefore learn that OK
 * was pressed only from the callback's side effect, such as clearing a cancelled flag.
 */
using System;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Handler class for use in a Dlp matches dialog.
	/// </summary>
    internal class DlpMatchesHandler : IDialogResults<Classification>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly Action _okAction;

        #region Constructor

        public DlpMatchesHandler(IShowAsDialog dialogHost, Action okAction = null)
        {
            _dialogHost = dialogHost;
            _okAction = okAction;
        }

        #endregion

        #region Methods

        public void CancelClick(Classification result)
        {
            _dialogHost.CloseDialog();
        }

        public void OkClick(Classification result)
        {
            // Skipped when no callback was given, as for the notify dialog, so OK there only
            // closes.
            _okAction?.Invoke();
            _dialogHost.CloseDialog();
        }

        #endregion
    }

	/// <summary>
	/// Handler class for use in a Dlp matches dialog with classifications.
	/// </summary>
    internal class DlpMatchesWithClassificationHandler : IDialogResults<Classification>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly Action<Classification> _okAction;

        #region Constructor

        public DlpMatchesWithClassificationHandler(IShowAsDialog dialogHost, Action<Classification> okAction = null)
        {
            _dialogHost = dialogHost;
            _okAction = okAction;
        }

        #endregion

        #region Methods

        public void CancelClick(Classification result)
        {
            _dialogHost.CloseDialog();
        }

        public void OkClick(Classification result)
        {
            // Passes on the picked classification, which the caller turns into the tag result.
            _okAction?.Invoke(result);
            _dialogHost.CloseDialog();
        }

        #endregion
    }
}
