/*
 * Passes the selected mechanism of the SelectDemMechanism control to the handler on OK, and the
 * same value on Cancel, because CancelResult is not overridden.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    public sealed class SelectMechanismViewModel : ObrabexDialogViewModel<Mechanism>
    {
        public SelectMechanismViewModel(IConfigureHost configureHost, SelectDemMechanism control, IDialogResults<Mechanism> handler)
            : base(configureHost, control, handler)
        {
        }

        /// <summary>
        /// Read when a button is pressed, so the handler gets the selection at that moment.
        /// </summary>
        protected override Mechanism Result => ((SelectDemMechanism)Control).SelectedMechanism;
    }
}
