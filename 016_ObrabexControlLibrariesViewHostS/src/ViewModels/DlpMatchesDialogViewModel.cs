using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// The selection is null when the data offers no classifications (confirm or notify only).
    /// </summary>
    public sealed class DlpMatchesDialogViewModel : ObrabexDialogViewModel<Classification>
    {
        public DlpMatchesDialogViewModel(IConfigureHost configureHost, DlpMatchesDialog control, IDlpMatchesData data, IDialogResults<Classification> handler)
            : base(configureHost, control, handler)
        {
        }

        protected override Classification Result => ((DlpMatchesDialog)Control).ClassificationControl?.SelectedClassification;
    }
}
