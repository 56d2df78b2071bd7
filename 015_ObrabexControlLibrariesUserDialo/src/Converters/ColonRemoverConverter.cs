namespace Obrabex.ControlLibraries.UserDialogs.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;


    /// <summary>
    /// Removes the colon from the end of the string.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    internal class ColonRemoverConverter : IValueConverter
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
            // Removes every colon, not just a trailing one, e.g. "To: a:b" becomes "To ab".
            if (value is string text)
            {
                return text.Replace(":", string.Empty);
            }

            // Values that are not strings, null included, go through unchanged.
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
