/*
 * Reduces the warning dialog to a go-on decision: the ErrorDialog control is hosted as it is, and
 * the handler receives a fixed answer for each button.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// OK reports true (go on), Cancel false.
    /// </summary>
    public sealed class ObrabexWarningDialogViewModel : ObrabexDialogViewModel<bool>
    {
        public ObrabexWarningDialogViewModel(IConfigureHost configureHost, ErrorDialog control, IInformationControlData data, IDialogResults<bool> handler)
            : base(configureHost, control, handler)
        {
        }

        /// <summary>
        /// Does not depend on the control. OK is always enabled because CanOk is not overridden.
        /// </summary>
        protected override bool Result => true;

        protected override bool CancelResult => false;
    }
}
