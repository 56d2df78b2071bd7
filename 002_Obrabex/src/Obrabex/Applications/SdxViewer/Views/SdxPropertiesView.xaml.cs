/*
 * Code-behind for the properties window, using the given view model as its data context and
 * exposing ShowDialog through IView. ConfigureDependancies ignores any configuration passed to it.
 */
using System;
using System.Windows;
using Obrabex.Applications.SdxViewer.ViewModels;

namespace Obrabex.Applications.SdxViewer.Views
{
    public partial class SdxPropertiesView : IView
    {
        public SdxPropertiesView(SdxPropertiesViewModel sdxFileViewModel)
        {
            InitializeComponent();

            this.DataContext = sdxFileViewModel;
        }

        public void ConfigureDependancies(Action<object> configuration)
        {
        }

        Nullable<bool> IView.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
