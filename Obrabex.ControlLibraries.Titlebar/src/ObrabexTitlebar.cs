using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.Titlebar
{
    /// <summary>
    /// A dialog title bar: the owning window's title and a close button that raises <see cref="Close"/>.
    /// The window itself decides what closing means (cancel, reject, pause), so the bar never closes it.
    /// </summary>
    public class ObrabexTitlebar : DockPanel
    {
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent(
            nameof(Close), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObrabexTitlebar));

        public event RoutedEventHandler Close
        {
            add => AddHandler(CloseEvent, value);
            remove => RemoveHandler(CloseEvent, value);
        }

        public ObrabexTitlebar()
        {
            var closeButton = new Button { Content = "\u2715", IsCancel = false, Padding = new Thickness(8, 2, 8, 2) };
            closeButton.Click += (sender, args) => RaiseEvent(new RoutedEventArgs(CloseEvent, this));
            SetDock(closeButton, Dock.Right);
            Children.Add(closeButton);

            var title = new TextBlock { Margin = new Thickness(8, 4, 8, 4), VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Window.Title))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
            });
            Children.Add(title);
        }
    }
}
