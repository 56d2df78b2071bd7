using System.Collections.ObjectModel;
using System.Windows.Input;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using DialogModels = Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// One recipient, attachment or subject line of the T&amp;P confirmation (013 TnpConfirmationDialog).
    /// </summary>
    internal sealed class TnpConfirmationViewItem : DialogModels.Confirm
    {
    }

    /// <summary>
    /// What TnpConfirmationDialog binds: the lines it lists and OK, which accepts them.
    /// </summary>
    internal sealed class TnpConfirmationViewModel
    {
        public TnpConfirmationViewModel()
        {
            OkCommand = new ActionCommand(_ => Accepted = true);
        }

        public ObservableCollection<TnpConfirmationViewItem> Items { get; } = new ObservableCollection<TnpConfirmationViewItem>();

        public ICommand OkCommand { get; }

        public bool Accepted { get; private set; }
    }
}
