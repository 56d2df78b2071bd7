/*
 * Draws semi-transparent watermark content over a Control as an adorner. It holds one
 * ContentPresenter as its only visual child, offsets it by the control's margin and padding, and
 * keeps the adorner's visibility bound to whether the control is visible.
 */
namespace Obrabex.ControlLibraries.DialogViews.Services
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Media;

    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            // Clicks and other input go through to the adorned control.
            IsHitTestVisible = false;

            // Example: a margin left of 10 with padding left of 4 gives a left offset of 4, and a
            // margin top of 2 with padding top of 2 gives a top offset of 4.
            _contentPresenter = new ContentPresenter { Content = watermark, Opacity = 0.5, Margin = new Thickness(Control.Margin.Left - 10 + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top, 0, 0) };

            // List-style controls get the watermark centred vertically and placed at the left. A
            // ComboBox keeps the default alignment.
            if ((Control is ItemsControl) && !(Control is ComboBox))
            {
                _contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                _contentPresenter.HorizontalAlignment = HorizontalAlignment.Left;
            }

            // Binding to IsVisible hides the watermark whenever the control is hidden.
            var b = new Binding("IsVisible")
            {
                Source = adornedElement,
                Converter = new BooleanToVisibilityConverter()
            };

            SetBinding(VisibilityProperty, b);
        }

        protected override int VisualChildrenCount => 1;

        private Control Control => (Control)AdornedElement;

        /// <summary>
        /// The index is ignored because the presenter is the only child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The watermark is measured against the control's current rendered size, and that size
            // is also what the adorner reports.
            _contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
