/*
 * Reads the choice from the hosted ClassificationDialog's classification control each time Result
 * is read. OK stays disabled until something is selected, and Cancel passes on the same selection,
 * which may be null.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    public sealed class ObrabexClassificationDialogViewModel : ObrabexDialogViewModel<Classification>
    {
        public ObrabexClassificationDialogViewModel(IConfigureHost configureHost, ClassificationDialog control, IDialogResults<Classification> handler)
            : base(configureHost, control, handler)
        {
        }

        /// <summary>
        /// Null when the control or its selection is missing.
        /// </summary>
        protected override Classification Result => ((ClassificationDialog)Control).ClassificationControl?.SelectedClassification;

        protected override bool CanOk() => Result != null;
    }
}
