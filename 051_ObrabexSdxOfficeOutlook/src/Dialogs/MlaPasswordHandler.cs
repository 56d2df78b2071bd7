using System;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Services;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// Dialog results for the password prompt. OK calls _okAction only when it was supplied,
    /// so it may be omitted.
    /// </summary>
    public class MlaPasswordHandler : IDialogResults<QuestionAndAnswer>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly Action<QuestionAndAnswer> _okAction;

        public MlaPasswordHandler(IShowAsDialog dialogHost, Action<QuestionAndAnswer> okAction = null)
        {
            _dialogHost = dialogHost;
            _okAction = okAction;
        }

        /// <summary>
        /// The callback runs before the dialog closes, so the answer is stored even though the
        /// close comes after.
        /// </summary>
        public void OkClick(QuestionAndAnswer result)
        {
            _okAction?.Invoke(result);
            _dialogHost.CloseDialog();
        }

        public void CancelClick(QuestionAndAnswer result)
        {
            _dialogHost.CloseDialog();
        }
    }
}
