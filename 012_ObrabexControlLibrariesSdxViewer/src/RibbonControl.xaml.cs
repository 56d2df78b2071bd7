namespace Obrabex.ControlLibraries.SdxViewerRibbon
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;

    /// <summary>
    /// Obrabex Secure Data Ribbon.
    /// </summary>
    public class RibbonControl : Control
    {
        /// <summary>
        /// ReplyPressed
        /// </summary>
        public static readonly DependencyProperty ReplyPressedProperty = DependencyProperty.Register(
            "ReplyPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// ReplyAllPressed
        /// </summary>
        public static readonly DependencyProperty ReplyAllPressedProperty = DependencyProperty.Register(
            "ReplyAllPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// OpenPressed
        /// </summary>
        public static readonly DependencyProperty OpenPressedProperty = DependencyProperty.Register(
            "OpenPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// ExportPressed
        /// </summary>
        public static readonly DependencyProperty ExportPressedProperty = DependencyProperty.Register(
            "ExportPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// PropertiesPressed
        /// </summary>
        public static readonly DependencyProperty PropertiesPressedProperty = DependencyProperty.Register(
            "PropertiesPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// RetryPressed
        /// </summary>
        public static readonly DependencyProperty RetryPressedProperty = DependencyProperty.Register(
            "RetryPressed",
            typeof(ICommand),
            typeof(RibbonControl),
            new PropertyMetadata(null));

        /// <summary>
        /// IsReplyVisible
        /// </summary>
        public static readonly DependencyProperty IsReplyVisibleProperty = DependencyProperty.Register(
            "IsReplyVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// IsReplyAllVisible
        /// </summary>
        public static readonly DependencyProperty IsReplyAllVisibleProperty = DependencyProperty.Register(
            "IsReplyAllVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// IsRetryVisible
        /// </summary>
        public static readonly DependencyProperty IsRetryVisibleProperty = DependencyProperty.Register(
            "IsRetryVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets is IsOpenVisible.
        /// </summary>
        public static readonly DependencyProperty IsOpenVisibleProperty = DependencyProperty.Register(
            "IsOpenVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets is IsExportVisible.
        /// </summary>
        public static readonly DependencyProperty IsExportVisibleProperty = DependencyProperty.Register(
            "IsExportVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets is IsPropertiesVisible.
        /// </summary>
        public static readonly DependencyProperty IsPropertiesVisibleProperty = DependencyProperty.Register(
            "IsPropertiesVisible",
            typeof(Visibility),
            typeof(RibbonControl),
            new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets is IsReplyVisible.
        /// </summary>
        public Visibility IsReplyVisible
        {
            // Holds a Visibility rather than a bool, so it can be bound directly to a Visibility
            // in the template without a converter; it defaults to Visible, so every action shows
            // until a caller hides it.
            get { return (Visibility)GetValue(IsReplyVisibleProperty); }
            set { SetValue(IsReplyVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsReplyAllVisible.
        /// </summary>
        public Visibility IsReplyAllVisible
        {
            // Defaults to Visible; setting Collapsed removes the button from layout, while Hidden
            // keeps its space in the ribbon.
            get { return (Visibility)GetValue(IsReplyAllVisibleProperty); }
            set { SetValue(IsReplyAllVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsExportVisible.
        /// </summary>
        public Visibility IsExportVisible
        {
            // Defaults to Visible like the other action flags, so it stays shown unless a caller
            // sets it.
            get { return (Visibility)GetValue(IsExportVisibleProperty); }
            set { SetValue(IsExportVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsOpenVisible.
        /// </summary>
        public Visibility IsOpenVisible
        {
            // Defaults to Visible; it is independent of whether OpenPressed has a command.
            get { return (Visibility)GetValue(IsOpenVisibleProperty); }
            set { SetValue(IsOpenVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsRetryVisible.
        /// </summary>
        public Visibility IsRetryVisible
        {
            // Defaults to Visible, so the retry action is shown even when there is nothing to
            // retry, unless the host hides it.
            get { return (Visibility)GetValue(IsRetryVisibleProperty); }
            set { SetValue(IsRetryVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsPropertiesVisible.
        /// </summary>
        public Visibility IsPropertiesVisible
        {
            // Defaults to Visible like the other action flags.
            get { return (Visibility)GetValue(IsPropertiesVisibleProperty); }
            set { SetValue(IsPropertiesVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets retry pressed.
        /// </summary>
        public ICommand RetryPressed
        {
            // Defaults to null; a button bound to a null command stays enabled but does nothing
            // when clicked.
            get { return (ICommand)GetValue(RetryPressedProperty); }
            set { SetValue(RetryPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets properties pressed.
        /// </summary>
        public ICommand PropertiesPressed
        {
            // Defaults to null; with a command set, its CanExecute drives whether the bound button
            // is enabled.
            get { return (ICommand)GetValue(PropertiesPressedProperty); }
            set { SetValue(PropertiesPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets export pressed.
        /// </summary>
        public ICommand ExportPressed
        {
            // Defaults to null, so nothing happens on export until a host binds a command here.
            get { return (ICommand)GetValue(ExportPressedProperty); }
            set { SetValue(ExportPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets open pressed.
        /// </summary>
        public ICommand OpenPressed
        {
            // Defaults to null; hiding the button through IsOpenVisible does not clear this
            // command.
            get { return (ICommand)GetValue(OpenPressedProperty); }
            set { SetValue(OpenPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets reply all pressed.
        /// </summary>
        public ICommand ReplyAllPressed
        {
            // Defaults to null, so reply-all does nothing until a command is bound.
            get { return (ICommand)GetValue(ReplyAllPressedProperty); }
            set { SetValue(ReplyAllPressedProperty, value); }
        }

        /// <summary>
        /// Gets or sets reply pressed.
        /// </summary>
        public ICommand ReplyPressed
        {
            // Defaults to null; the XAML template picks this up by the registered name
            // "ReplyPressed", so renaming the property breaks those bindings.
            get { return (ICommand)GetValue(ReplyPressedProperty); }
            set { SetValue(ReplyPressedProperty, value); }
        }

        /// <summary>
        /// Initializes static members of the <see cref="RibbonControl"/> class.
        /// </summary>
        static RibbonControl()
        {
            // Points DefaultStyleKey at this type so WPF looks up the implicit style keyed by
            // RibbonControl, normally in Themes/Generic.xaml; without a style that matches, the
            // control has no template and renders nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonControl), new FrameworkPropertyMetadata(typeof(RibbonControl)));
        }
    }
}
