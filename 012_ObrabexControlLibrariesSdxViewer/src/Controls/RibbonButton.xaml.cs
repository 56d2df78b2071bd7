/*
 * Extends the WPF Button with four dependency properties: a DrawingImage and three strings that
 * styles, templates and bindings can read or set. Each CLR property only wraps GetValue and
 * SetValue on its registered field, so values flow through the dependency property system.
 */
using System.Windows;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.SdxViewerRibbon.Controls
{
    public class RibbonButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Registered with null defaults and no change callbacks, so setting a value only stores
        /// it.
        /// </summary>
        public static readonly DependencyProperty RibbonImageProperty =
            DependencyProperty.Register(nameof(RibbonImage), typeof(DrawingImage),
                typeof(RibbonButton),
                new PropertyMetadata(null));
        public static readonly DependencyProperty RibbonTitleProperty =
            DependencyProperty.Register(nameof(RibbonTitle), typeof(string),
                typeof(RibbonButton),
                new PropertyMetadata(null));
        public static readonly DependencyProperty ToolTitleProperty =
            DependencyProperty.Register(nameof(ToolTitle), typeof(string),
                typeof(RibbonButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTextProperty =
            DependencyProperty.Register(nameof(ToolText), typeof(string),
                typeof(RibbonButton),
                new PropertyMetadata(null));

        public DrawingImage RibbonImage
        {
            // The cast returns null while the property is unset, so readers must handle a missing
            // image.
            get { return (DrawingImage)GetValue(RibbonImageProperty); }
            set { SetValue(RibbonImageProperty, value); }
        }
        public string RibbonTitle
        {
            get { return (string)GetValue(RibbonTitleProperty); }
            set { SetValue(RibbonTitleProperty, value); }
        }
        public string ToolTitle
        {
            get { return (string)GetValue(ToolTitleProperty); }
            set { SetValue(ToolTitleProperty, value); }
        }
        public string ToolText
        {
            // Returns null until set, like the other three properties.
            get { return (string)GetValue(ToolTextProperty); }
            set { SetValue(ToolTextProperty, value); }
        }
    }
}
