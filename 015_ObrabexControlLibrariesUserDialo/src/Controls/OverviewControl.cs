/*
 * Defines a templated control that carries a heading, a body string and a Markdig pipeline. All
 * three are dependency properties, so a style or template can bind to them, and the class itself
 * does no rendering.
 */
using Markdig;
using System.Windows;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    public class OverviewControl : BrandedControl
    {
        static OverviewControl()
        {
            // Points the default style key at this type, so WPF looks for a theme style keyed to
            // OverviewControl instead of using the BrandedControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverviewControl), new FrameworkPropertyMetadata(typeof(OverviewControl)));
        }

        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
            name: nameof(Heading),
            propertyType: typeof(string),
            ownerType: typeof(OverviewControl),
            typeMetadata: new PropertyMetadata(default(string))
        );

        public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
            name: nameof(Body),
            propertyType: typeof(string),
            ownerType: typeof(OverviewControl),
            typeMetadata: new PropertyMetadata(default(string))
        );

        /// <summary>
        /// Defaults to null, and nothing in this class builds a pipeline, so one must be assigned
        /// from outside.
        /// </summary>
        public static readonly DependencyProperty MarkdownPipelineProperty = DependencyProperty.Register(
            name: nameof(MarkdownPipeline),
            propertyType: typeof(MarkdownPipeline),
            ownerType: typeof(OverviewControl),
            typeMetadata: new PropertyMetadata(null)
        );

        public string Heading
        {
            get => (string)GetValue(HeadingProperty);
            set => SetValue(HeadingProperty, value);
        }

        public string Body
        {
            get => (string)GetValue(BodyProperty);
            set => SetValue(BodyProperty, value);
        }

        public MarkdownPipeline MarkdownPipeline
        {
            get => (MarkdownPipeline)GetValue(MarkdownPipelineProperty);
            set => SetValue(MarkdownPipelineProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base template is applied, so keyboard Tab navigation skips the
            // control itself.
            IsTabStop = false;
        }
    }
}
