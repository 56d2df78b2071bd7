using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// OK (send) is offered once every listed item is confirmed; OK reports true, Cancel false.
    /// </summary>
    public sealed class ObrabexConfirmSendViewModel : ObrabexDialogViewModel<bool>
    {
        public ObrabexConfirmSendViewModel(IConfigureHost configureHost, ConfirmSend control, IDialogResults<bool> handler)
            : base(configureHost, control, handler)
        {
        }

        protected override bool Result => true;

        protected override bool CancelResult => false;

        protected override bool CanOk() => ((ConfirmSend)Control).ConfirmEnabled;
    }
}
