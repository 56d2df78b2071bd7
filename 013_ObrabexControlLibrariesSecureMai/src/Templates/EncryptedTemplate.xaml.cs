/*
 * Code-behind for a XAML resource dictionary whose button click handler hides whatever the clicked
 * button's template places as its first visual child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.SecureMail.Templates
{
    public partial class EncryptedTemplate : ResourceDictionary
    {
       

        public EncryptedTemplate()
        {
            InitializeComponent();
        }

        private void ContentControlButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (VisualTreeHelper.GetChild(button, 0) is FrameworkElement container)
                {
                    // Hidden, unlike Collapsed, keeps the element's layout space.
                    container.Visibility = Visibility.Hidden;
                }
            }            
        }
    }
}
