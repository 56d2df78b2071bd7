/*
 * Shows a title, a message and an icon in a templated WPF control that parent dialogs fill by
 * calling Configure from their own OnApplyTemplate. Title and Message are dependency properties,
 * so the template can bind to them. Icon is a plain property, read only when this control's
 * template is applied, to put an icon resource into PART_Icon. When both texts are blank the
 * control hides itself instead. Each render may also swap in a style found under a component
 * resource key for its type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public class InformationControl : Control
    {
        #region Properties

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Registered in the static constructor with an empty string default, so Message and Title
        /// read as empty rather than null until set.
        /// </summary>
        public static readonly DependencyProperty MessageProperty;

        public static readonly DependencyProperty TitleProperty;

        public InformationControlIcon Icon
        {
            get; set;
        }

        private ContentControl ContentControl
        {
            get; set;
        }

        #endregion Properties

        #region Constructors

        static InformationControl()
        {
            MessageProperty = DependencyProperty.Register("Message",
                typeof(string), typeof(InformationControl), new PropertyMetadata(string.Empty));

            TitleProperty = DependencyProperty.Register("Title",
                typeof(string), typeof(InformationControl), new PropertyMetadata(string.Empty));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationControl), new FrameworkPropertyMetadata(typeof(InformationControl)));
        }

        #endregion Constructors

        #region Methods

        public void Configure(IInformationControlData data)
        {
            // The panel shows if either text has content, so Title "Error" with Message " " still
            // shows. If both are null or whitespace, it hides and leaves Icon, Message and Title
            // unchanged.
            if (!string.IsNullOrWhiteSpace(data.Message) || !string.IsNullOrWhiteSpace(data.Title))
            {
                Icon = data.Icon;
                Message = data.Message;
                Title = data.Title;
            }
            else
            {
                // Hidden keeps the control's layout space, unlike Collapsed.
                Visibility = Visibility.Hidden;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ContentControl = GetTemplateChild("PART_Icon") as ContentControl;
            SetIcon(Icon);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // GetType gives the runtime type, so a subclass looks up its own key. The lookup
            // repeats on every render.
            var style = TryFindResource(new ComponentResourceKey(GetType(), GetType().Name)) as Style;

            if (style != null)
            {
                Style = style;
            }
        }

        /// <summary>
        /// Needs PART_Icon in the template, because ContentControl is used without a null check.
        /// FindResource throws if a key isn't found. Enum values not listed fall to the information
        /// icon.
        /// </summary>
        private void SetIcon(InformationControlIcon icon)
        {
            switch (icon)
            {
                case InformationControlIcon.Error:
                    {
                        ContentControl.Content = FindResource("ErrorIcon");
                        break;
                    }
                case InformationControlIcon.Information:
                    {
                        ContentControl.Content = FindResource("InformationIcon");
                        break;
                    }
                case InformationControlIcon.Question:
                    {
                        ContentControl.Content = FindResource("QuestionIcon");
                        break;
                    }
                case InformationControlIcon.Tick:
                    {
                        ContentControl.Content = FindResource("TickIcon");
                        break;
                    }
                case InformationControlIcon.Warning:
                    {
                        ContentControl.Content = FindResource("WarningIcon");
                        break;
                    }
                default:
                    {
                        ContentControl.Content = FindResource("InformationIcon");
                        break;
                    }
            }
        }

        #endregion Methods
    }
}
