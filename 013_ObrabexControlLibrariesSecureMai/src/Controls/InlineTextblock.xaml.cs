/*
 * Code-behind for an inline-editable text control. Four dependency properties carry the text, a
 * maximum length, the image visibility and the text alignment for the XAML to bind. None of them
 * has a change callback, so all reaction to their values happens in markup. Releasing the mouse on
 * the image focuses the TextBox and starts Storyboard1 from the Border's resources. Pressing
 * Return moves focus away from the TextBox.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// Interaction logic for InlineTextblock.xaml
    /// </summary>
    public sealed partial class InlineTextblock
    {
        public static readonly DependencyProperty CustomTextProperty =
            DependencyProperty.Register(nameof(CustomText), typeof(string), typeof(InlineTextblock));

        /// <summary>
        /// Registered as a double with no metadata, so it reads 0.0 until something sets it.
        /// </summary>
        public static readonly DependencyProperty CustomMaxLengthProperty =
            DependencyProperty.Register(nameof(CustomMaxLength), typeof(double), typeof(InlineTextblock));

        public static readonly DependencyProperty CustomImageVisibilityProperty =
            DependencyProperty.Register(nameof(CustomImageVisibility), typeof(Visibility), typeof(InlineTextblock));

        public static readonly DependencyProperty CustomTextAlignmentProperty =
            DependencyProperty.Register(nameof(CustomTextAlignment), typeof(TextAlignment), typeof(InlineTextblock));

        public string CustomText
        {
            get => (string)GetValue(CustomTextProperty);
            set => SetValue(CustomTextProperty, value);
        }

        public double CustomMaxLength
        {
            get => (double)GetValue(CustomMaxLengthProperty);
            set => SetValue(CustomMaxLengthProperty, value);
        }

        public Visibility CustomImageVisibility
        {
            get => (Visibility)GetValue(CustomImageVisibilityProperty);
            set => SetValue(CustomImageVisibilityProperty, value);
        }

        public TextAlignment CustomTextAlignment
        {
            get => (TextAlignment)GetValue(CustomTextAlignmentProperty);
            set => SetValue(CustomTextAlignmentProperty, value);
        }

        public InlineTextblock()
        {
            InitializeComponent();
        }
        private void Image_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A missing Storyboard1 resource yields null and is skipped by the ?. operator. Any
            // other exception, such as a resource of the wrong type, is swallowed by the empty
            // catch, so the click never throws.
            try
            {
                TextBox.Focus();
                ((Storyboard)Border.Resources["Storyboard1"])?.Begin();
            }
            catch { }
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // the 'enter' key ends the edit state by moving
            // focus from the textbox to the control itself

            if (e.Key == Key.Return)
            {
                // Only Return is handled; every other key goes on to the TextBox unchanged.
                InlineTextBlockUserControl.Focus();
            }
        }
    }
}
