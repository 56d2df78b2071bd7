/*
 * Takes the selected classification from the EncryptionPrompt's control whenever it is needed. OK
 * requires a selection, and Cancel hands over whatever is currently selected.
 */
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    public sealed class ObrabexEncryptionPromptViewModel : ObrabexDialogViewModel<Classification>
    {
        public ObrabexEncryptionPromptViewModel(IConfigureHost configureHost, EncryptionPrompt control, IDialogResults<Classification> handler)
            : base(configureHost, control, handler)
        {
        }

        protected override Classification Result => ((EncryptionPrompt)Control).ClassificationControl?.SelectedClassification;

        /// <summary>
        /// Result is read again here, so OK reflects the live selection.
        /// </summary>
        protected override bool CanOk() => Result != null;
    }
}
