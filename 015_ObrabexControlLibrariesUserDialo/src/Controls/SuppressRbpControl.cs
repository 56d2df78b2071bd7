/*
 * Templated control with one bool property, ShouldSuppress, which starts false and can be set or
 * bound by its style or host.
 */
using System.Windows;

namespace Obrabex.ControlLibraries.UserDialogs.Controls;

internal class SuppressRbpControl : BrandedControl
{
    public static readonly DependencyProperty ShouldSuppressProperty = DependencyProperty.Register("ShouldSuppress", typeof(bool), typeof(SuppressRbpControl), new PropertyMetadata(false));

    /// <summary>
    /// Makes WPF look up this control's default style by its own type instead of BrandedControl's.
    /// </summary>
    static SuppressRbpControl()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SuppressRbpControl), new FrameworkPropertyMetadata(typeof(SuppressRbpControl)));
    }

    public bool ShouldSuppress
    {
        get => (bool)GetValue(ShouldSuppressProperty);
        set => SetValue(ShouldSuppressProperty, value);
    }
}
