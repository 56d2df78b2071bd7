/*
 * Wraps a text field and exposes its text, maximum length and alignment as dependency properties,
 * and moves focus back to the control itself when Return is pressed. DateTimePicker's arrow-key
 * handler treats instances named "hours" and "mins" as its hour and minute fields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public sealed partial class InlineTextblock
    {
        public InlineTextblock()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty CustomTextProperty =
            DependencyProperty.Register("CustomText", typeof(string), typeof(InlineTextblock));

        /// <summary>
        /// Stored as a double, and read and written through the CustomMaxLength wrapper.
        /// </summary>
        public static readonly DependencyProperty CustomMaxLengthProperty =
            DependencyProperty.Register("CustomMaxLength", typeof(double), typeof(InlineTextblock));

        public static readonly DependencyProperty CustomTextAlignmentProperty =
            DependencyProperty.Register("CustomTextAlignment", typeof(TextAlignment), typeof(InlineTextblock));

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

        public TextAlignment CustomTextAlignment
        {
            get => (TextAlignment)GetValue(CustomTextAlignmentProperty);
            set => SetValue(CustomTextAlignmentProperty, value);
        }

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return moves keyboard focus from the inner text box to InlineTextBlockUserControl,
            // so typing in the field ends there; other keys are left alone.
            if (e.Key == Key.Return)
            {
                InlineTextBlockUserControl.Focus();
            }
        }
    }
}
