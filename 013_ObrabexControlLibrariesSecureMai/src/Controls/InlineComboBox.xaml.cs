/*
 * Code-behind for a combo box control that exposes its own items source and selected item as
 * dependency properties for the XAML to bind. It also reacts to two events from that markup.
 * Clicking the image hands keyboard focus to the inner ComboBox. Closing the drop-down clears
 * keyboard focus and then starts a storyboard taken from the Border's resources.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// Interaction logic for InlineComboBox.xaml
    /// </summary>
    public sealed partial class InlineComboBox
    {
        public static readonly DependencyProperty CustomItemsSourceProperty = DependencyProperty.Register(nameof(CustomItemsSource), typeof(IEnumerable), typeof(InlineComboBox));
        /// <summary>
        /// Registered with type Selection, so WPF rejects a value of any other type set on this
        /// property.
        /// </summary>
        public static readonly DependencyProperty CustomSelectedItemProperty = DependencyProperty.Register(nameof(CustomSelectedItem), typeof(Selection), typeof(InlineComboBox));

        public IEnumerable CustomItemsSource
        {
            get => (IEnumerable)GetValue(CustomItemsSourceProperty);
            set => SetValue(CustomItemsSourceProperty, value);
        }

        public Selection CustomSelectedItem
        {
            get => (Selection)GetValue(CustomSelectedItemProperty);
            set => SetValue(CustomSelectedItemProperty, value);
        }

        public InlineComboBox()
        {
            InitializeComponent();
        }

        private void ComboBox_OnDropDownClosed(object sender, System.EventArgs e)
        {
            // If Storyboard2 is missing from the Border's resources, the cast yields null and the
            // Begin call on the next line throws, since nothing here guards it.
            Keyboard.ClearFocus();
            ((Storyboard)Border.Resources["Storyboard2"]).Begin(this);
        }

        private void Image_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ComboBox.Focus();
        }
    }
}
