namespace Obrabex.ControlLibraries.Authentication.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts a bound value to a double (for size bindings); values that are no number pass through.
    /// </summary>
    internal class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible convertible && double.TryParse(convertible.ToString(culture), NumberStyles.Float, culture, out var result) ? result : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
