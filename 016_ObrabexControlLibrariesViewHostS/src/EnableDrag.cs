/*
 * Provides an attached boolean property that lets the user drag the enclosing window by holding
 * the left mouse button over any element it is set on. Setting the property adds or removes a
 * MouseMove handler. That handler walks up the visual tree to the first Window and calls DragMove
 * on it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.ViewHost.Services
{
    internal class EnableDrag
    {
        public static readonly DependencyProperty EnableDragProperty =
            DependencyProperty.RegisterAttached("EnableDrag", typeof(bool), typeof(EnableDrag),
                new PropertyMetadata(default(bool), OnLoaded));

        public static bool GetEnableDrag(DependencyObject element)
        {
            return (bool)element.GetValue(EnableDragProperty);
        }

        public static void SetEnableDrag(DependencyObject element, bool value)
        {
            element.SetValue(EnableDragProperty, value);
        }

        private static void OnLoaded(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only UIElements raise MouseMove, so the property has no effect on other dependency
            // objects.
            if (!(dependencyObject is UIElement element) ||
                !(dependencyPropertyChangedEventArgs.NewValue is bool newValue))
            {
                return;
            }

            // WPF raises this callback only when the value actually changes, so a false-to-true
            // change subscribes the handler once.
            if (newValue)
            {
                element.MouseMove += UIElementOnMouseMove;
            }
            else
            {
                element.MouseMove -= UIElementOnMouseMove;
            }
        }

        private static void UIElementOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            if (!(sender is UIElement element))
            {
                return;
            }

            // Window.DragMove needs the left button to be held down, so plain hover moves return
            // here.
            if (mouseEventArgs.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            DependencyObject parent = element;
            var count = 0;
            while (!(parent is Window))
            {
                parent = VisualTreeHelper.GetParent(parent);
                count++;
                // Walking stops without dragging if the element has no Window ancestor (the parent
                // becomes null) or after 1000 levels.
                if (parent == null || count == 1000)
                {
                    return;
                }
            }

            (parent as Window).DragMove();
        }
    }
}
