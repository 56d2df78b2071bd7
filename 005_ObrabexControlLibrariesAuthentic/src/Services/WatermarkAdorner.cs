/*
 * Draws a half-transparent watermark over a control as an adorner whose single ContentPresenter
 * child takes the control's render size. Its visibility follows the control's IsVisible. It is not
 * hit-testable, so input reaches the control underneath.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Obrabex.ControlLibraries.Authentication.Services
{
    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            IsHitTestVisible = false;

            // The left offset is margin plus padding minus 17, so Margin.Left 5 and Padding.Left 4
            // give -8. The top offset is margin plus padding.
            _contentPresenter = new ContentPresenter { Content = watermark, Opacity = 0.5, Margin = new Thickness(Control.Margin.Left - 17 + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top, 0, 0) };

            // List-style controls other than ComboBox place the watermark vertically centred at
            // the left.
            if (Control is ItemsControl && !(Control is ComboBox))
            {
                _contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                _contentPresenter.HorizontalAlignment = HorizontalAlignment.Left;
            }

            //Hide the control adorner when the adorned element is hidden
            var binding = new System.Windows.Data.Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() };
            SetBinding(VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount => 1;

        private Control Control => (Control)AdornedElement;

        /// <summary>
        /// Returns the presenter for any index, which matches the child count of one.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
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
