using System;
using System.Windows;
using System.Windows.Controls;

namespace Obrabex.ControlLibraries.StandardControls.DateTimeControl
{
    /// <summary>
    /// A date picker with a time of day: the selected date plus SelectedTimeSpan gives SelectedDateTime.
    /// </summary>
    public class SimpleDateTime : DatePicker
    {
        public static readonly DependencyProperty SelectedTimeSpanProperty = DependencyProperty.Register(
            nameof(SelectedTimeSpan), typeof(TimeSpan), typeof(SimpleDateTime), new PropertyMetadata(TimeSpan.Zero));

        public TimeSpan SelectedTimeSpan
        {
            get => (TimeSpan)GetValue(SelectedTimeSpanProperty);
            set => SetValue(SelectedTimeSpanProperty, value);
        }

        public DateTime? SelectedDateTime => SelectedDate?.Date.Add(SelectedTimeSpan);
    }
}
