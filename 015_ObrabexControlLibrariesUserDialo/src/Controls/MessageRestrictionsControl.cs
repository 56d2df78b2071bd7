/*
 * Lets a user set optional earliest and latest UTC times for a message, each guarded by its own
 * enable flag. The two DateTime? dependency properties hold the times and the two bool properties
 * hold the flags. Changing a flag either fills the matching time from a date picker in the control
 * template or clears it to null. Every change of a time raises the matching routed event with a
 * DateTimeEventArgs, so listeners see null whenever a restriction is switched off.
 */
using System;
using System.Windows;
using Obrabex.ControlLibraries.StandardControls.DateTimeControl;
using Obrabex.ControlLibraries.UserDialogs.EventArgs;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// Represents a control that is responsible for capturing message restriction.
    /// </summary>
    public class MessageRestrictionsControl : BrandedControl
    {
        // routed event for pref changed in not before
        public static readonly RoutedEvent NotBeforeUtcChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(NotBeforeUtcChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DateTime?));

        // routed event for pref changed in not after
        public static readonly RoutedEvent NotAfterUtcChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(NotAfterUtcChanged), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DateTime?));

        /// <summary>
        /// Stores the time exactly as given and defaults to null; only the copy sent in
        /// NotBeforeUtcChanged is converted to UTC.
        /// </summary>
        public static readonly DependencyProperty NotBeforeUtcProperty =
            DependencyProperty.Register(nameof(NotBeforeUtc), typeof(DateTime?), typeof(MessageRestrictionsControl), new PropertyMetadata(null, NotBeforeUtcCallback));

        public static readonly DependencyProperty NotAfterUtcProperty =
            DependencyProperty.Register(nameof(NotAfterUtc), typeof(DateTime?), typeof(MessageRestrictionsControl), new PropertyMetadata(null, NotAfterUtcCallback));

        /// <summary>
        /// Defaults to false; switching it on or off drives NotBeforeUtc through
        /// NotBeforeEnabledCallback.
        /// </summary>
        public static readonly DependencyProperty NotBeforeEnabledProperty =
            DependencyProperty.Register(nameof(NotBeforeEnabled), typeof(bool), typeof(MessageRestrictionsControl), new PropertyMetadata(false, NotBeforeEnabledCallback));

        public static readonly DependencyProperty NotAfterEnabledProperty =
            DependencyProperty.Register(nameof(NotAfterEnabled), typeof(bool), typeof(MessageRestrictionsControl), new PropertyMetadata(false, NotAfterEnabledCallback));

        static MessageRestrictionsControl()
        {
            // Makes WPF use the default style and template keyed to this type, which is where the
            // enabled callbacks look for the ValidFromDatePicker and ValidUntilDatePicker parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageRestrictionsControl), new FrameworkPropertyMetadata(typeof(MessageRestrictionsControl)));
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="MessageRestrictionsControl"/> class.
        /// </summary>
        /// <param name="notBeforeUtc">The not before UTC.</param>
        /// <param name="notAfterUtc">The not after UTC.</param>
        public MessageRestrictionsControl(DateTime? notBeforeUtc, DateTime? notAfterUtc)
        {
            // The flags are switched on before the times are set. No template has been applied
            // yet, so GetTemplateChild finds no picker and the enabled callback sets the time to
            // null, which is already its value. Setting the time afterwards then sees the flag on
            // and raises the changed event with the UTC value. In the reverse order, the enable
            // step would wipe out the time just given.
            if (notBeforeUtc.HasValue)
            {
                NotBeforeEnabled = true;
            }

            if (notAfterUtc.HasValue)
            {
                NotAfterEnabled = true;
            }

            // A null argument leaves the flag off and the time null, so no event is raised for it.
            NotBeforeUtc = notBeforeUtc;
            NotAfterUtc = notAfterUtc;
        }

        /// <summary>
        /// Occurs when the not before UTC value changes.
        /// </summary>
        public event RoutedEventHandler NotBeforeUtcChanged
        {
            // Handlers receive a DateTimeEventArgs here and cast the RoutedEventArgs to read
            // DateTimeUtc.
            add => AddHandler(NotBeforeUtcChangedEvent, value);
            remove => RemoveHandler(NotBeforeUtcChangedEvent, value);
        }

        /// <summary>
        /// Occurs when the not after UTC value changes.
        /// </summary>
        public event RoutedEventHandler NotAfterUtcChanged
        {
            add => AddHandler(NotAfterUtcChangedEvent, value);
            remove => RemoveHandler(NotAfterUtcChangedEvent, value);
        }

        /// <summary>
        /// Gets or sets the value of the NotBeforeUtc property. 
        /// </summary>
        public DateTime? NotBeforeUtc
        {
            get => (DateTime?)GetValue(NotBeforeUtcProperty);
            set => SetValue(NotBeforeUtcProperty, value);
        }

        /// <summary>
        /// Gets or sets the value of the NotAfterUtc property. 
        /// </summary>
        public DateTime? NotAfterUtc
        {
            get => (DateTime?)GetValue(NotAfterUtcProperty);
            set => SetValue(NotAfterUtcProperty, value);
        }

        /// <summary>
        /// Gets or sets the value of the NotBeforeEnabled property. 
        /// </summary>
        public bool NotBeforeEnabled
        {
            get => (bool)GetValue(NotBeforeEnabledProperty);
            set => SetValue(NotBeforeEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets the value of the NotAfterEnabled property. 
        /// </summary>
        public bool NotAfterEnabled
        {
            get => (bool)GetValue(NotAfterEnabledProperty);
            set => SetValue(NotAfterEnabledProperty, value);
        }

        /// <summary>
        /// Handles Valid Not After UTC Dependency property change
        /// </summary>
        /// <param name="d">The sender.</param>
        /// <param name="e">The event data</param>
        private static void NotAfterUtcCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every change of NotAfterUtc, including the null set by
            // NotAfterEnabledCallback. With the flag on, the event carries the new value after
            // ToUniversalTime. A Utc-kind value passes through unchanged, a Local or Unspecified
            // value is shifted by the machine's offset, and null stays null.
            if (d is MessageRestrictionsControl control)
            {
                if (control.NotAfterEnabled)
                {
                    DateTime? eventValue = (e.NewValue as DateTime?)?.ToUniversalTime();

                    // The raw new value is tested for DateTime.MinValue, not the converted one,
                    // and is reported as null, as if no time were set.
                    if (e.NewValue as DateTime? == DateTime.MinValue)
                    {
                        eventValue = null;
                    }

                    control.RaiseEvent(new DateTimeEventArgs(NotAfterUtcChangedEvent, d, eventValue));
                }
                else
                {
                    // With the flag off, the event reports null whatever value is stored.
                    control.RaiseEvent(new DateTimeEventArgs(NotAfterUtcChangedEvent, d, null));
                }
            }
        }

        /// <summary>
        /// Handles Valid Not Before UTC Dependency property change.
        /// </summary>
        /// <param name="d">The sender.</param>
        /// <param name="e">The event data</param>
        private static void NotBeforeUtcCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Follows the same rules as NotAfterUtcCallback, for the earliest time and
            // NotBeforeUtcChanged.
            if (d is MessageRestrictionsControl control)
            {
                if (control.NotBeforeEnabled)
                {
                    DateTime? eventValue = (e.NewValue as DateTime?)?.ToUniversalTime();

                    if (e.NewValue as DateTime? == DateTime.MinValue)
                    {
                        eventValue = null;
                    }

                    control.RaiseEvent(new DateTimeEventArgs(NotBeforeUtcChangedEvent, d, eventValue));
                }
                else
                {
                    control.RaiseEvent(new DateTimeEventArgs(NotBeforeUtcChangedEvent, d, null));
                }
            }
        }

        /// <summary>
        /// Switching the flag on copies the time shown in the ValidFromDatePicker part into
        /// NotBeforeUtc. Switching it off, or switching it on before the template is applied, sets
        /// NotBeforeUtc to null. If the time was not already null, that raises NotBeforeUtcChanged
        /// through its own callback.
        /// </summary>
        private static void NotBeforeEnabledCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MessageRestrictionsControl control && e.NewValue is bool isChecked)
            {
                if (isChecked && control.GetTemplateChild("ValidFromDatePicker") is SimpleDateTime validFrom)
                {
                    if (validFrom.SelectedDateTime.HasValue)
                    {
                        control.NotBeforeUtc = validFrom.SelectedDateTime;
                    }
                    else
                    {
                        // With no chosen date-time, the picker's display date plus its chosen time
                        // of day is used; for example, a display date at midnight plus a 09:30
                        // span gives 09:30 on that day.
                        DateTime time = validFrom.DisplayDate;
                        time = time.Add(validFrom.SelectedTimeSpan);

                        control.NotBeforeUtc = time;
                    }
                }
                else
                {
                    control.NotBeforeUtc = null;
                }
            }
        }

        /// <summary>
        /// Mirrors NotBeforeEnabledCallback for NotAfterUtc, reading the ValidUntilDatePicker part.
        /// </summary>
        private static void NotAfterEnabledCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MessageRestrictionsControl control && e.NewValue is bool isChecked)
            {
                if (isChecked && control.GetTemplateChild("ValidUntilDatePicker") is SimpleDateTime validUntil)
                {
                    if (validUntil.SelectedDateTime.HasValue)
                    {
                        control.NotAfterUtc = validUntil.SelectedDateTime;
                    }
                    else
                    {
                        DateTime time = validUntil.DisplayDate;
                        time = time.Add(validUntil.SelectedTimeSpan);

                        control.NotAfterUtc = time;
                    }
                }
                else
                {
                    control.NotAfterUtc = null;
                }
            }
        }
    }
}
