/*
 * Hosts the secure mail preview. It loads the templates and styles the preview needs, plus a light
 * or dark set of controls, icons and brushes chosen from the Outlook theme. The Reply, Reply all,
 * Forward and close buttons and the Escape key are forwarded to the DataContext when it implements
 * IPreviewHandler; otherwise those handlers do nothing. Hyperlink clicks open a mailto address,
 * and clicking a tagged content control starts whatever its Tag holds. Resources are set once, in
 * the constructor.
 */
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Registrar.ThemeKeys;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// Interaction logic for SwitchPreviewWpf.xaml
    /// </summary>
    public partial class SwitchPreviewWpf : UserControl
    {
        public SwitchPreviewWpf()
        {
            InitializeComponent();
            ApplyTheme();
            // PreviewKeyDown tunnels from the root downward, so this control sees Escape before
            // any focused child control can consume it.
            PreviewKeyDown += SwitchPreviewKeyDown;
        }

        #region Theme

        private void ApplyTheme()
        {
            // Clearing drops any dictionaries declared in the XAML, so everything the templates
            // reference must come from the dictionaries added below.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/ErrorTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/ViewMessageTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/LoadingTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/PolicyNotesTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/RequestAccessTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/OfflineAccessTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/EncryptedTemplate.xaml", UriKind.RelativeOrAbsolute) });
            Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Styles/ButtonResources.xaml", UriKind.RelativeOrAbsolute) });

            // The theme sets are added last, and WPF uses the later merged dictionary for a key
            // defined in more than one, so these override any matching keys in the templates and
            // styles above.
            if (new OfficeSettings().OutlookThemeRegistry() == OutlookTheme.Dark)
            {
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Dark/ControlsDark.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Dark/IconsDark.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Dark/DarkBrushes.xaml", UriKind.RelativeOrAbsolute) });
            }
            else
            {
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Light/ControlsLight.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Light/IconsLight.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new SharedResourceDictionary { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Light/LightBrushes.xaml", UriKind.RelativeOrAbsolute) });
            }
        }

        #endregion Theme

        #region General

        private void ClosePreview_Click(object sender, RoutedEventArgs e) => (DataContext as IPreviewHandler)?.ClosePreview();

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The handler prefixes e.Uri with "mailto:" and hands the result to the shell; a null
            // Uri yields a bare "mailto:".
            System.Diagnostics.Process.Start("mailto:" + e.Uri?.ToString());
            // Marking the event handled stops the routed event from reaching outer handlers or a
            // navigation host.
            e.Handled = true;
        }

        #endregion General

        #region Banner

        private void ReplyClick(object sender, RoutedEventArgs e) => (DataContext as IPreviewHandler)?.Reply(false);

        /// <summary>
        /// Reply and Reply all make the same IPreviewHandler call and differ only in the boolean
        /// flag passed.
        /// </summary>
        private void ReplyAllClick(object sender, RoutedEventArgs e) => (DataContext as IPreviewHandler)?.Reply(true);

        private void ForwardClick(object sender, RoutedEventArgs e) => (DataContext as IPreviewHandler)?.Forward();

        #endregion Banner

        #region Access

        private void CloudMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a ContentControl with a non-null Tag is acted on. Its Tag is turned into a
            // string and passed to Process.Start, so the shell opens it with whatever handler the
            // system has registered.
            if (sender is not ContentControl cc || cc.Tag == null) return;
            System.Diagnostics.Process.Start(cc.Tag.ToString());
        }

        #endregion

        #region SwitchPreview

        private void SwitchPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;

            // Handling Escape before closing keeps the key from also reaching child controls or an
            // enclosing window.
            e.Handled = true;
            (DataContext as IPreviewHandler)?.ClosePreview();
        }

        #endregion SwitchPreview
    }
}
