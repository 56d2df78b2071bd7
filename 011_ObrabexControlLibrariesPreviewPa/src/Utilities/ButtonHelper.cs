/*
 * Provides an attached bool? property that turns a Button into a dialog-closing button. When the
 * property changes on an element, the change callback throws if the element is not a Button.
 * Otherwise it adds a Click handler that writes the property's value to the DialogResult of the
 * window holding the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.PreviewPane.Utilities
{
    internal static class ButtonHelper
    {
        public static bool? GetDialogResult(DependencyObject obj)
        {
            return (bool?)obj.GetValue(DialogResultProperty);
        }

        public static void SetDialogResult(DependencyObject obj, bool? value)
        {
            obj.SetValue(DialogResultProperty, value);
        }

        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(ButtonHelper),
                new UIPropertyMetadata
                {
                    PropertyChangedCallback = (obj, e) =>
                    {
                        var button = obj as Button;
                        if (button == null)
                        {
                            throw new InvalidOperationException
                                ("Can only use ButtonHelper.DialogResult on a Button control");
                        }
                        // The handler reads the property at click time, not when it is attached,
                        // so later assignments decide what a click writes.
                        button.Click += (sender, e2) => Window.GetWindow(button).DialogResult =
                            GetDialogResult(button);
                    }
                }
            );    
    }
}
