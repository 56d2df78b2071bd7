/*
 * Switches the package properties control to a dark look when OfficeSettings reports the Outlook
 * theme as Dark. It does this by replacing the control's merged resource dictionaries with dark
 * icon and control sets plus combo box, expander and scroll viewer templates. In any other theme,
 * the dictionaries declared in the XAML stay as they are. The swap happens once, in the
 * constructor.
 */
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Libraries.Registrar.ThemeKeys;
using System.Windows.Controls;
using System.Windows;
using System;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// Interaction logic for PackageProperties.xaml
    /// </summary>
    public partial class PackageProperties : UserControl
    {
        public PackageProperties()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent so that the dictionaries loaded from the XAML
            // already exist when ApplyTheme clears them.
            ApplyTheme();
        }

        #region Theme

        private void ApplyTheme()
        {
            if (new OfficeSettings().OutlookThemeRegistry() == OutlookTheme.Dark)
            {
                // Clearing first drops every dictionary declared in the XAML, so in dark mode keys
                // are resolved only from the five dictionaries added below.
                Resources.MergedDictionaries.Clear();
                Resources.MergedDictionaries.Add(new ResourceDictionary
                { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Dark/IconsDark.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new ResourceDictionary
                { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/Resources/Dark/ControlsDark.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new ResourceDictionary
                { Source = new Uri("/Obrabex.ControlLibraries.Branding;component/BaseTemplates/ComboBoxTemplate.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new ResourceDictionary
                { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Controls/ExpanderTemplate.xaml", UriKind.RelativeOrAbsolute) });
                Resources.MergedDictionaries.Add(new ResourceDictionary
                { Source = new Uri("/Obrabex.ControlLibraries.SecureMail;component/Templates/ScrollViewerTemplate.xaml", UriKind.RelativeOrAbsolute) });
            }
        }

        #endregion Theme
    }
}
