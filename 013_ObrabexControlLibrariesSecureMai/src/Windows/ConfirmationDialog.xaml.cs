/*
 * Shows a question and title in a WPF window whose view model is a ConfirmationDialogViewModel,
 * and closes it when that view model raises CloseWindow. A dark control dictionary is merged when
 * the Outlook theme reads as dark.
 */
using System;
using System.Windows;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Registrar.ThemeKeys;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    public partial class ConfirmationDialog : Window
    {
        public static ConfirmationDialog Create(string question, string title=null)
        {
            return new ConfirmationDialog
            {
                DataContext = new ConfirmationDialogViewModel(question, title)
            };
        }

        public ConfirmationDialog()
        {
            InitializeComponent();
            ApplyTheme();


            // The hookup waits for Loaded because Create assigns DataContext in an object
            // initializer, which runs only after this constructor returns.
            Loaded += (o, a) =>
            {
                if (DataContext is IClosableWindow closableViewModel)
                {
                    closableViewModel.CloseWindow += (o2, ce) =>
                    {
                        if (ce.SetDialogResult)
                            DialogResult = ce.DialogResult;
                        Close();
                    };
                }
            };
        }

        private void ApplyTheme()
        {
            if (new OfficeSettings().OutlookThemeRegistry() == OutlookTheme.Dark)
                Resources.MergedDictionaries.Add(new ResourceDictionary()
                {
                    Source = new Uri(@"/Obrabex.ControlLibraries.Theme;component/ControlsDark.xaml", UriKind.RelativeOrAbsolute)
                });
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
