/*
 * Result handler for the mechanism selection dialog. OK passes the picked mechanism to the
 * optional callback, which the service uses to find the chosen element, and then closes; Cancel
 * closes without calling it.
 */
using System;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Services;
using Obrabex.Sdx.Office.Outlook.Legacy;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    public class MechanismHandler : IDialogResults<Mechanism>
    {
        private readonly IShowAsDialog _dialogHost;
        private readonly Action<Mechanism> _okAction;

        public MechanismHandler(IShowAsDialog dialogHost, Action<Mechanism> okAction = null)
        {
            _dialogHost = dialogHost;
            _okAction = okAction;
        }

        public void CancelClick(Mechanism result)
        {
            _dialogHost.CloseDialog();
        }

        public void OkClick(Mechanism result)
        {
            _okAction?.Invoke(result);
            _dialogHost.CloseDialog();
        }
    }
}
