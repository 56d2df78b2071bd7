namespace Obrabex.ControlLibraries.UserDialogs.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter that performs subtraction on a double value
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    internal class SubtractionConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be an integer string; "12" turns 100.0 into 88.0, while "12.5"
            // fails to parse and the value passes through unchanged.
            if (value is double val && parameter is string subtractValueString && int.TryParse(subtractValueString, out var subtractValue))
            {
                return val - subtractValue;
            }

            // Non-double values, or a missing or bad parameter, come back unchanged.
            return value;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="NotImplementedException">Convert Back Not Implemented</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
