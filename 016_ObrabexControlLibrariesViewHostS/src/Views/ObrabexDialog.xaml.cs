using System.Windows;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.ViewHost.ViewModels;

namespace Obrabex.ControlLibraries.ViewHost.Views
{
    /// <summary>
    /// The modal window of one prompt; its buttons run the view model's commands, whose handler
    /// closes it through IShowAsDialog.CloseDialog.
    /// </summary>
    public partial class ObrabexDialog : Window
    {
        public ObrabexDialog(ObrabexDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            CancelButton.Content = FileReaderCache.ObrabexFileReader?["WpfCancel"];
        }
    }
}
