using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Obrabex.ControlLibraries.PreviewPane.Templates
{
    public partial class ViewMessageTemplate
    {
        /// <summary>
        /// Every row's Loaded event overwrites this, so the last header grid loaded sets the height
        /// that all animations use. It stays 0 until the first load, and then both directions
        /// animate from 0 to 0.
        /// </summary>
        private double _headerHeight; // assigned when the header row is loaded

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ViewMessageTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the resource dictionary items' Loaded event.
        /// Assigns _headerHeight from the loaded grid's height.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void MessageLoaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            // The height is read once at load, so later resizes of the header are not reflected. A
            // sender that isn't a Grid gives 0.
            _headerHeight = grid?.ActualHeight ?? 0;
        }

        /// <summary>
        /// Handles the toggle button click event to animate the header row.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Header_Expand(object sender, RoutedEventArgs e)
        {
            // The toggle must sit inside a Grid that has at least one row definition. The first
            // row is the header.
            var row = FindParent<Grid>(sender as ToggleButton).RowDefinitions.First();
            // A checked toggle collapses the row. An unchecked or indeterminate (null) toggle
            // expands it.
            var isChecked = (sender as ToggleButton)?.IsChecked ?? false;
            Animate(row, isChecked);
        }

        /// <summary>
        /// Animates a row using the specified collapse check.
        /// </summary>
        /// <param name="row">Row to animate.</param>
        /// <param name="collapse">If set to <c>true</c> [collapse].</param>
        private void Animate(DependencyObject row, bool collapse)
        {
            // A new storyboard is built on every click. Beginning it replaces any animation still
            // running on the same property. Once it finishes, its end value keeps overriding
            // MaxHeight.
            var sb = new Storyboard();
            var duration = new Duration(TimeSpan.FromMilliseconds(500));
            var easingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            var animation = new DoubleAnimation { EasingFunction = easingFunction, Duration = duration };
            sb.Children.Add(animation);
            // From is fixed rather than taken from the current value, so a click during an
            // animation jumps to the start height.
            if (collapse)
            {
                animation.From = _headerHeight;
                animation.To = 0;
            }
            else
            {
                animation.From = 0;
                animation.To = _headerHeight;
            }
            Storyboard.SetTarget(animation, row);
            // MaxHeight is animated instead of Height so the row's own Height setting stays in
            // place and only limits the visible size.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(RowDefinition.MaxHeight)"));
            sb.Begin();
        }

        /// <summary>
        /// Finds a specific ancestor of a DependencyObject.
        /// </summary>
        /// <typeparam name="T">Any DependencyObject.</typeparam>
        /// <param name="child">The child.</param>
        /// <param name="name">The name of the parent element.</param>
        /// <returns>The specified ancestor.</returns>
        public static T FindParent<T>(DependencyObject child, string name = null) where T : DependencyObject
        {
            while (true)
            {
                // The search starts at the parent, so the child itself is never returned. Only the
                // visual tree is walked, so elements in a context menu's popup never reach the
                // window's elements.
                var parentObject = VisualTreeHelper.GetParent(child);
                if (parentObject == null) return null;

                var parent = parentObject as T;
                if (name != null)
                {
                    // With a name, the match must be both of type T and carry that Name. Nearer
                    // ancestors of type T with other names are skipped.
                    if (parent?.GetValue(FrameworkElement.NameProperty)?.ToString() == name)
                    {
                        return parent;
                    }
                }
                else
                {
                    if (parent != null) return parent;
                }

                child = parentObject;
            }
        }

        /// <summary>
        /// Finds a specific child of a Visual.
        /// </summary>
        /// <typeparam name="T">Any DependencyObject.</typeparam>
        /// <param name="myVisual">The parent.</param>
        /// <param name="name">The name of the child element.</param>
        /// <returns>The specified child.</returns>
        public static T FindChild<T>(Visual myVisual, string name = null) where T : DependencyObject
        {
            if (myVisual == null) return null;

            // Depth-first, checking each child before descending into it, so the first match in
            // document order wins.
            for (var c = 0; c < VisualTreeHelper.GetChildrenCount(myVisual); c++)
            {
                var child = (Visual)VisualTreeHelper.GetChild(myVisual, c);
                var childAsT = child as T;
                if (name != null)
                {
                    if (childAsT?.GetValue(FrameworkElement.NameProperty)?.ToString() == name)
                    {
                        return childAsT;
                    }
                }
                else
                {
                    if (childAsT != null) return childAsT;
                }

                // recursive call
                var found = FindChild<T>(child, name);
                if (found != null) return found;
            }

            return null;
        }

        /// <summary>
        /// Gets the parent control of a context menu.
        /// </summary>
        /// <typeparam name="T">Type of control (a context menu).</typeparam>
        /// <param name="obj">The context menu.</param>
        /// <returns>The parent control.</returns>
        private object GetParentControl<T>(object obj) where T : Control
        {
            // A context menu lives outside its owner's visual tree, so PlacementTarget is the only
            // link back to the control. This works only for items placed directly in the
            // ContextMenu.
            return (((obj as T)?.Parent as ContextMenu)?.PlacementTarget);
        }

        /// <summary>
        /// Selects an item in the attachment list.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void SelectListItem(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement original)
            {
                if (original is Button button && button.ContextMenu != null)
                {
                    button.ContextMenu.PlacementTarget = button;
                    // Left placement puts the menu to the left of the button. Shifting it right by
                    // the button width plus 3 and down by the height plus 1 lines it up under the
                    // button. For a 20×16 button the offsets are 23 and 17.
                    button.ContextMenu.HorizontalOffset = button.ActualWidth + 3;
                    button.ContextMenu.VerticalOffset = button.ActualHeight + 1;
                    button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                }
            
                // The list item is found from the handler's sender, not from the clicked element.
                var parent = FindParent<ListBoxItem>(sender as Button);
                if (parent != null) parent.IsSelected = true;
            }
        }

        /// <summary>
        /// Displays the attachment context menu on a right click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args.</param>
        private void Email_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement original)
            {
                Button button = null;
                if (original is Button) button = original as Button;
                else
                {
                    // A right click anywhere in the attachment info opens the menu of the first
                    // Button inside AttachmentMenuGrid.
                    var grid = FindParent<Grid>(original, "AttachmentInfoGrid");
                    if (grid != null)
                        button = FindChild<Button>(FindChild<Grid>(grid, "AttachmentMenuGrid"));
                }
            
                if (button?.ContextMenu != null)
                {
                    button.ContextMenu.PlacementTarget = button;
                    button.ContextMenu.HorizontalOffset = button.ActualWidth + 3;
                    button.ContextMenu.VerticalOffset = button.ActualHeight + 1;
                    button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                    button.ContextMenu.IsOpen = true;
                }

            }
        }

        /// <summary>
        /// Handles MenuItem Click event to copy information on the HTML preview page.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void MenuItemCopy_OnClick(object sender, RoutedEventArgs e)
        {
            var contextMenu = (sender as MenuItem)?.Parent as ContextMenu;
            // Only a ContextMenu whose Tag holds the rendered HTML document does anything.
            if (contextMenu?.Tag != null)
            {
                (contextMenu.Tag as mshtml.HTMLDocument)?.execCommand("COPY", false, Type.Missing);
            }
        }
        
        /// <summary>
        /// Invokes a print dialog on the message preview.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void MenuItemPrint_OnClick(object sender, RoutedEventArgs e)
        {
            var contextMenu = (sender as MenuItem)?.Parent as ContextMenu;
            if (contextMenu?.Tag != null)
            {
                (contextMenu.Tag as mshtml.HTMLDocument)?.execCommand("PRINT", false, Type.Missing);
            }
        }

        /// <summary>
        /// Copies email information when the copy command is executed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event args.</param>
        private void CopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CopyEmailAddress(sender);
        }

        /// <summary>
        /// Selects the entire email address when the email text box gets or loses mouse capture.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="mouseEventArgs">Event args.</param>
        private void EmailMouseCapture(object sender, MouseEventArgs mouseEventArgs)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// Copies the entire email address to the clipboard when the copy context menu item is selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="routedEventArgs">Event args.</param>
        private void CopyEmailCommand(object sender, RoutedEventArgs routedEventArgs)
        {
            CopyEmailAddress(sender);
        }

        /// <summary>
        /// Copies the entire email address to the clipboard
        /// </summary>
        /// <param name="sender">Sender.</param>
        private void CopyEmailAddress(object sender)
        {
            // The sender must be a MenuItem in a ContextMenu whose target is a TextBox; otherwise
            // nothing is copied.
            var textbox = GetParentControl<MenuItem>(sender) as TextBox;
            if (textbox != null)
            {
                if (textbox.Text.EndsWith("; "))
                {
                    // This also changes the shown text. TrimEnd strips every trailing ';' and
                    // space, not just one "; ".
                    textbox.Text = textbox.Text.TrimEnd(new[] { ';', ' ' });
                }
                // Tag holds the address. If Text differs from it, or Tag isn't a string, the
                // result is "Text <Tag>".
                Clipboard.SetText(
                    textbox.Text.Equals(textbox.Tag)
                        ? textbox.Text // if email typed was email
                        : $"{textbox.Text} <{textbox.Tag}>"); // if email typed was alias
            }
        }
    }
}
