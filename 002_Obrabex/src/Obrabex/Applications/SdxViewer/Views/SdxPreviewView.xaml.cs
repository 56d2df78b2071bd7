/*
 * Code-behind for the package preview window. The constructor gives the view model a retry command
 * and a properties-message callback, both backed by this view's PreviewPane, then makes the view
 * model the data context. Decryption success and failure events from the pane switch the retry,
 * reply, reply-all and properties buttons and copy the package result and label into the view
 * model. A configuration set through ConfigureDependancies is applied to the PreviewPane when the
 * window loads.
 */
using System;
using System.Windows;
using Obrabex.Applications.SdxViewer.Messages;
using Obrabex.Applications.SdxViewer.ViewModels;
using Obrabex.ControlLibraries.PreviewPane.Controls;
using GalaSoft.MvvmLight.CommandWpf;

namespace Obrabex.Applications.SdxViewer.Views
{
    public partial class SdxPreviewView : IView
    {
        private readonly SdxPreviewViewModel _sdxFileViewModel;

        private Action<object> ConfiguredDependacies { get; set; }

        public SdxPreviewView(SdxPreviewViewModel sdxFileViewModel)
        {
            InitializeComponent();

            _sdxFileViewModel = sdxFileViewModel;
            _sdxFileViewModel.RetryPressed = new RelayCommand(Retry, false);
            _sdxFileViewModel.RequestPropertiesMessage = RequestPropertiesMessage;
            this.DataContext = sdxFileViewModel;
            this.Loaded += SdxPreviewView_Loaded;
            ContentRendered += Window_ContentRendered;
        }

        /// <summary>
        /// A message is built only when both the media id and the classification policy are
        /// present. Otherwise the caller receives null.
        /// </summary>
        private ShowPropertiesMessage RequestPropertiesMessage()
        {
            return PreviewPane.PackageResult.OpenPackageResult.MediaId != null &&
                   PreviewPane.ClassificationPolicy != null
                ? new ShowPropertiesMessage(
                    PreviewPane.PackageResult.OpenPackageResult.MediaId,
                    PreviewPane.ClassificationPolicy)
                : null;
        }

        private void SdxPreviewView_Loaded(object sender, RoutedEventArgs e)
        {
            // The window is made topmost and activated so it opens in front of other windows.
            // Window_ContentRendered turns Topmost off again once the content has been drawn.
            Topmost = true;
            Activate();
            // Nothing happens if no configuration was set before the window loaded. A later call
            // to ConfigureDependancies is not applied.
            ConfiguredDependacies?.Invoke(PreviewPane);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Topmost = false;
        }

        public void ConfigureDependancies(Action<object> configuration)
        {
            ConfiguredDependacies = configuration;
        }

        public void Retry()
        {
            PreviewPane.Update();
        }

        private void PreviewPane_OnPackageDecryptionSuccess(object sender, RoutedEventArgs e)
        {

            _sdxFileViewModel.RetryVisibility = Visibility.Collapsed;
            _sdxFileViewModel.ReplyVisibility = Visibility.Visible;
            // After a successful decrypt, retry is hidden and reply and properties are shown;
            // reply-all is added only for packages without the advanced structure.
            _sdxFileViewModel.PropertiesVisibility = Visibility.Visible;
            _sdxFileViewModel.PackageResult = PreviewPane.PackageResult;
            if (!PreviewPane.PackageResult.OpenPackageResult.OpenPackageContext.IsAdvancedStructure)
            {
                _sdxFileViewModel.ReplyAllVisibility = Visibility.Visible;
                
            }
            // For example, a media label of "X" becomes "[X] - Package Reader".
            _sdxFileViewModel.MediaLabel = "[" + PreviewPane.PackageResult.OpenPackageResult.MediaLabel + "] - Package Reader";
        }

        private void PreviewPane_OnPackageDecryptionFailed(object sender, RoutedEventArgs e)
        {

            // Reply visibility is not changed here, so a reply button shown after an earlier
            // success stays visible.
            _sdxFileViewModel.RetryVisibility = Visibility.Visible;
            _sdxFileViewModel.PropertiesVisibility = Visibility.Collapsed;
        }

        Nullable<bool> IView.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
