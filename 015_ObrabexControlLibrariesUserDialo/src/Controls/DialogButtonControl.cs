/*
 * Builds a right-aligned row of four buttons in code and turns each button's Click into one of the
 * control's own events, raised with the control rather than the inner button as sender. All four
 * buttons start collapsed. ConfigureButtons, called with a message's Buttons, then sets each
 * button's text and shows only those whose Show flag is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// The dialog's OK, Cancel, Confirm and Reject buttons; a message's Buttons decide which show and their text.
    /// </summary>
    public class DialogButtonControl : UserControl
    {
        private readonly System.Windows.Controls.Button _ok;
        private readonly System.Windows.Controls.Button _cancel;
        private readonly System.Windows.Controls.Button _confirm;
        private readonly System.Windows.Controls.Button _reject;

        public DialogButtonControl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // Buttons are added in the order OK, Confirm, Reject, Cancel, which is their
            // left-to-right order on screen. If no handler is subscribed to the matching event, a
            // click does nothing.
            _ok = AddButton(panel, (s, e) => OkClick?.Invoke(this, e));
            _confirm = AddButton(panel, (s, e) => ConfirmClick?.Invoke(this, e));
            _reject = AddButton(panel, (s, e) => RejectClick?.Invoke(this, e));
            _cancel = AddButton(panel, (s, e) => CancelClick?.Invoke(this, e));
            Content = panel;
        }

        public event EventHandler OkClick;

        public event EventHandler CancelClick;

        public event EventHandler ConfirmClick;

        public event EventHandler RejectClick;

        public void ConfigureButtons(Buttons buttons)
        {
            Configure(_ok, buttons.OkButton, buttons.ShowOk);
            Configure(_cancel, buttons.CancelButton, buttons.ShowCancel);
            Configure(_confirm, buttons.ConfirmButton, buttons.ShowConfirm);
            Configure(_reject, buttons.RejectButton, buttons.ShowReject);
        }

        private static void Configure(System.Windows.Controls.Button button, Mediator.Models.Button model, bool show)
        {
            // A null model leaves the button with no content, so a button shown without a model
            // appears blank.
            button.Content = model?.Text;
            button.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private static System.Windows.Controls.Button AddButton(Panel panel, RoutedEventHandler click)
        {
            var button = new System.Windows.Controls.Button
            {
                Margin = new Thickness(4), MinWidth = 75, Visibility = Visibility.Collapsed
            };
            button.Click += click;
            panel.Children.Add(button);
            return button;
        }
    }
}
