/*
 * Text box that raises a bubbling Submit routed event when Return is pressed and again whenever it
 * loses focus, so pressing Return and then leaving the box raises Submit twice.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Obrabex.Applications.DocumentViewer
{
    class SubmitTextBox : TextBox
    {

        public static readonly RoutedEvent SubmitEvent = EventManager.RegisterRoutedEvent("Submit", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubmitTextBox));
   
        // Signature used by every other built-in event 
        public event RoutedEventHandler Submit
        {
            add { AddHandler(SubmitEvent, value); }
            remove { RemoveHandler(SubmitEvent, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Raised in the preview phase, before the base handler processes the key.
                OnSubmitEvent(new RoutedEventArgs(SubmitEvent, this));
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Submit fires on every focus loss, even when the text is unchanged.
            OnSubmitEvent(new RoutedEventArgs(SubmitEvent, this));
            base.OnLostFocus(e);
        }

        protected virtual void OnSubmitEvent(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }
    }
}
