/*
 * Holds a ProgressState dependency property, defaulting to None, plus a bubbling routed event that
 * the property's CLR setter raises after storing each value, so ancestor elements can react to
 * state changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Obrabex.ControlLibraries.Theme
{
    public partial class ProgressIcon : UserControl
    {
        public ProgressIcon()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(ProgressState),
            typeof(ProgressIcon),
            new PropertyMetadata(ProgressState.None));

        public ProgressState State
        {
            get => (ProgressState)GetValue(StateProperty);
            // The event fires only through this setter, even when the value is unchanged;
            // bindings, styles or animations write StateProperty through SetValue directly and
            // raise nothing.
            set 
            {
                SetValue(StateProperty, value);
                RaiseProgressStateChangeEvent();
            }
        }

        public event RoutedEventHandler ProgressStateChange
        {
            add => AddHandler(ProgressStateChangeEvent, value);
            remove => RemoveHandler(ProgressStateChangeEvent, value);
        }

        /// <summary>
        /// Bubble routing lets handlers on any ancestor element receive the event.
        /// </summary>
        public static readonly RoutedEvent ProgressStateChangeEvent = EventManager.RegisterRoutedEvent(
            "ProgressStateChange",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ProgressIcon));

        private void RaiseProgressStateChangeEvent()
        {
            var args = new RoutedEventArgs(ProgressStateChangeEvent);
            RaiseEvent(args);
        }
    }
}
