using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.PreviewPane.Utilities
{
    /// <summary>
    /// Attached property that shows an HTML string in a WebBrowser, which has no bindable content of its own.
    /// </summary>
    internal static class BrowserHelper
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserHelper),
            new PropertyMetadata(null, (obj, e) => (obj as WebBrowser)?.NavigateToString(string.IsNullOrEmpty((string)e.NewValue) ? " " : (string)e.NewValue)));

        public static string GetHtml(DependencyObject obj) => (string)obj.GetValue(HtmlProperty);

        public static void SetHtml(DependencyObject obj, string value) => obj.SetValue(HtmlProperty, value);
    }
}
