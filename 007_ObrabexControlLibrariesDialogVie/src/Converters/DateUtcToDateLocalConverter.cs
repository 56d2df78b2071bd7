/*
 * Converts a bound DateTime from UTC to local time, and back from local to UTC.
 */
namespace Obrabex.ControlLibraries.DialogViews.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class DateUtcToDateLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime, including null, becomes null. A value with
            // Unspecified kind is treated as UTC.
            return (value as DateTime?)?.ToLocalTime();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as DateTime?)?.ToUniversalTime();
        }
    }
}
