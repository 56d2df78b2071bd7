/*
 * Templated control whose default style is keyed to its own type and which holds one string,
 * ThrobberText, for that style to use.
 */
using System.Windows;

namespace Obrabex.ControlLibraries.UserDialogs.Controls;

public sealed class ThrobberControl : BrandedControl
{
    /// <summary>
    /// The default is null. Bindings to this property are two-way unless a binding says otherwise,
    /// so changes made on the control flow back to the bound source.
    /// </summary>
    public static readonly DependencyProperty ThrobberTextProperty = DependencyProperty.Register("ThrobberText", typeof(string), typeof(ThrobberControl), new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    static ThrobberControl()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ThrobberControl), new FrameworkPropertyMetadata(typeof(ThrobberControl)));
    }

    public string ThrobberText
    {
        get => (string)GetValue(ThrobberTextProperty);
        set => SetValue(ThrobberTextProperty, value);
    }
}
