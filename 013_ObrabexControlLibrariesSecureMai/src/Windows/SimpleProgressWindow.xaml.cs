/*
 * Runs the work behind an IProgressProvider in a centred window, using a
 * SimpleProgressWindowViewModel as its data context. Once loaded, the window closes itself when
 * that view model raises CloseWindow through IClosableWindow, and sets DialogResult first if the
 * event asks for it. A dark control dictionary is merged when the Outlook theme reads as dark.
 */
using System;
using System.Windows;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Registrar.ThemeKeys;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    /// <summary>
    /// <see cref="SimpleProgressWindowViewModel"/> with provided IProgressProvider
    /// </summary>
    public partial class SimpleProgressWindow : CenterWindow
    {
        /// <summary>
        /// The three flags go straight to the view model, which decides when to raise CloseWindow
        /// and whether it carries a dialog result.
        /// </summary>
        public static SimpleProgressWindow Create(IProgressProvider provider, bool allowCancel = true, bool closeOnSuccess = true, bool setDialogResult = true)
        {
            return new SimpleProgressWindow
            {
                DataContext = new SimpleProgressWindowViewModel(provider, allowCancel, closeOnSuccess, setDialogResult)
            };
        }

        public SimpleProgressWindow()
        {
            InitializeComponent();
            ApplyTheme();

            Loaded += (o, a) =>
            {
                if (DataContext is IClosableWindow closableViewModel)
                {
                    closableViewModel.CloseWindow += (o2, ce) =>
                    {
                        // WPF accepts DialogResult only on a window opened with ShowDialog, so a
                        // view model that requests it needs the window shown modally.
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
