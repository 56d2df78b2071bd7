using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

namespace Obrabex.Sdx.Office.Outlook.Views
{
    /// <summary>The large file transfer pane hosted by <see cref="LftMailItemSide"/>.</summary>
    public partial class LftSideBar
    {
        public LftSideBar()
        {
            InitializeComponent();
        }

        /// <summary>Asks the view model for the add-file dialog, which LftMailItemSide shows.</summary>
        private void OnAddFilesClick(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as AttachmentsViewModel)?.RequestAddFile();
        }
    }
}
