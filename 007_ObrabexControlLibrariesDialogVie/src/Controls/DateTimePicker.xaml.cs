/*
 * Combines a date picker with two editable hour and minute fields into one control whose value is
 * the Date dependency property. Hours and Minutes are string views over Date: their setters
 * rebuild Date, and each change to Date raises PropertyChanged for both so they are read again. Up
 * and Down arrow keys on the hour or minute field step Date by one unit, and the text input and
 * paste handlers block non-digit text. The _justClosed flag is set whenever the calendar closes or
 * a date is picked, and it lets a later click on the picker's text box reopen the calendar.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrabex.ControlLibraries.DialogViews.Properties.Annotations;

namespace Obrabex.ControlLibraries.DialogViews.Controls
{
    public partial class DateTimePicker : System.ComponentModel.INotifyPropertyChanged
    {
        public DateTimePicker()
        {
            InitializeComponent();
            IsTabStop = true;
        }

        /// <summary>
        /// Set by every handler that closes the calendar or picks a date, and cleared by the next
        /// mouse-down on the text box; while it is set, that mouse-down reopens the calendar.
        /// </summary>
        private bool _justClosed;
        /// <summary>
        /// Registered as attached but used through the Date wrapper; it defaults to null, binds
        /// two-way by default and calls OnValueChanged on each change.
        /// </summary>
        public static readonly DependencyProperty DateProperty = DependencyProperty.RegisterAttached("Date", typeof(DateTime?),
            typeof(DateTimePicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValueChanged));

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Hours
        {
            // Gives the hour as two digits, so 7 becomes "07"; Date is never null here because its
            // getter falls back to the current time.
            get => Date?.Hour.ToString("00");
            set
            {
                // Empty or out-of-range text, such as "24" or "-1", is replaced by "00" so the
                // DateTime constructor gets a valid hour.
                if ((string.IsNullOrEmpty(value)) || (int.Parse(value) > 23) || (int.Parse(value) < 0))
                {
                    value = "00";
                }

                // Keeps the date and the minute, sets the new hour and always sets the seconds to
                // zero.
                Date = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, int.Parse(value), Date.Value.Minute, 0);
            }
        }

        public string Minutes
        {
            get => Date?.Minute.ToString("00");
            set
            {
                // Same guard as Hours with 59 as the upper bound, so "60" becomes "00".
                if ((string.IsNullOrEmpty(value)) || (int.Parse(value) > 59) || (int.Parse(value) < 0))
                {
                    value = "00";
                }
                Date = new DateTime(Date.Value.Year, Date.Value.Month, Date.Value.Day, Date.Value.Hour, int.Parse(value), 0);
            }
        }

        public DateTime? Date
        {
            get
            {
                // An unset or null value reads as DateTime.Now, so Date.Value never throws for
                // callers; the stored property itself stays null until something sets it.
                if (GetValue(DateProperty) != null)
                {
                    return (DateTime?)GetValue(DateProperty);
                }
               return DateTime.Now;
            }

            set => SetValue(DateProperty, value);
        }

        /// <summary>
        /// Raises PropertyChanged for Hours and then for Minutes, so both string views are read
        /// again after any change to Date.
        /// </summary>
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            switch (sender)
            {
                case DateTimePicker dateTimePicker:
                    dateTimePicker.OnPropertyChanged(nameof(Hours));
                    break;
            }
            
            if (sender is DateTimePicker pickerLater)
            {
                pickerLater.OnPropertyChanged(nameof(Minutes));
            }
        }

        private void Down(object sender, KeyEventArgs args)
        {
            var currentDate = Date.Value;

            // The sender's Name, "hours" or "mins", decides which unit the key changes.
            var inlineTextblock = sender as InlineTextblock;

            if (args.Key == Key.Down)
            {
                if (inlineTextblock.Name == "hours")
                {
                    // Down only steps while the result stays later than midnight today: at 00:30
                    // today, Down on hours would give 23:30 yesterday and is ignored, and reaching
                    // midnight exactly is also refused.
                    if (currentDate.AddHours(-1) > DateTime.Today)
                    {
                        Date = currentDate.AddHours(-1);
                    }
                }

                if (inlineTextblock.Name == "mins")
                {
                    if (currentDate.AddMinutes(-1) > DateTime.Today)
                    {
                        Date = currentDate.AddMinutes(-1);
                    }
                }
            }

            if (args.Key == Key.Up)
            {
                if (inlineTextblock.Name == "hours")
                {
                    // On the last day DateTime can hold, adding an hour at 23:xx would pass
                    // DateTime.MaxValue and throw, so on that day Up is only applied while the
                    // hour is below 23.
                    if (currentDate.Date != DateTime.MaxValue.Date)
                    {
                        Date = currentDate.AddHours(1);
                    }
                    else if (currentDate.Hour != 23)
                    {
                        Date = currentDate.AddHours(1);
                    }
                }

                if (inlineTextblock.Name == "mins")
                {
                    // Same guard for minutes: on the last representable day, only 23:59 is left
                    // unchanged, since one more minute would overflow DateTime.
                    if (currentDate.Date != DateTime.MaxValue.Date)
                    {
                        Date = currentDate.AddMinutes(1);
                    }
                    else
                    {
                        if (currentDate.Hour != 23)
                        {
                            Date = currentDate.AddMinutes(1);
                        }
                        else if (currentDate.Minute != 59)
                        {
                            Date = currentDate.AddMinutes(1);
                        }
                    }
                }
            }
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsValidInput returns true when the text holds a non-digit, so setting Handled to
            // that result blocks letters and symbols while digits pass through.
            e.Handled = IsValidInput(e.Text);
        }

        private void OnPreviewTextPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = (string)e.DataObject.GetData(typeof(string));
                // Pasted text with any non-digit cancels the paste, and text made only of digits
                // is let through.
                if (IsValidInput(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // Data that is not a string is always rejected.
                e.CancelCommand();
            }
        }

        private bool IsValidInput(string text)
        {
            // Matches any single character outside 0–9; an empty string has no match and counts as
            // acceptable.
            Regex regex = new Regex("[^0-9]");
            return regex.IsMatch(text);
        }

        private void DatePicker_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Clicking 'Tab' key to select date from the DatePicker calendar clashes with the 
            // tabbing to the hours and mins spinners. When I used the Tab key to select the date
            // and close the calendar, the WPF control would then automatically focus on the Hours TextBox
            // just to the right of the parent DatePicker control, messing up the tab selection order.
            // This event makes sure that when a date is chosen using the Tab key, focus jumps back
            // to the ParentDateTimePickerUserControl DateTimePicker control, to enable the correct tabbing order.
            if (e.Key == Key.Tab && DatePicker.IsDropDownOpen)
            {
                DatePicker.IsDropDownOpen = false;
                // Marks the Tab close so that the next click on the text box reopens the calendar.
                _justClosed = true;
            }
        }

        private void DatePicker_OnCalendarClosed(object sender, RoutedEventArgs e)
        {
            // Needed for Windows built-in themes, when calendar is closed set focus to 
            // parent DateTimePicker control. This allows the other ListEditor controls to receive
            // focus when tabbing between them.
            DateTimePickerUserControl.Focus();
            _justClosed = true;
        }

        private void DatePicker_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a date also counts as a close for the text-box click toggle.
            _justClosed = true;
        }

        private void DateTimePicker_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // If the dateTimePicker witnesses a mouse leave event,
            // close the DatePicker calendar
            if (DatePicker.IsDropDownOpen)
            {
                // If closing throws, the exception is swallowed and the mouse event is marked
                // handled; the flag is set either way.
                try
                {
                    DatePicker.IsDropDownOpen = false;
                }
                catch
                {
                    e.Handled = true;
                }

                _justClosed = true;
            }
        }

        #region Date picker toggle fix

        /// <summary>
        /// Reopens the calendar only when one of the handlers above has just closed it and it is
        /// not open now. Every click then clears the flag, so a second click with no close in
        /// between leaves the calendar alone.
        /// </summary>
        private void PART_TextBox_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // When clicked once calendar appears, when clicked twice, calendar disappears again
            if (_justClosed && !DatePicker.IsDropDownOpen)
            {
                try
                {
                    DatePicker.IsDropDownOpen = true;
                }
                catch
                {
                    e.Handled = true;
                }
            }

            _justClosed = false;
        }

        #endregion
    }
}
