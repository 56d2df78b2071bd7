using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;

namespace Obrabex.ControlLibraries.PreviewPane.Controls
{
    public partial class PreviewPane
    {
        /// <summary>
        /// TreeView.SelectedItem cannot be bound, so the folder view's tree hands its selection to the view model here.
        /// </summary>
        private void FolderTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((sender as TreeView)?.DataContext is SdxFolderViewViewModel folderView && e.NewValue is TreeViewItemModel directory)
            {
                folderView.SelectedDirectoryItem = directory;
            }
        }
    }
}
