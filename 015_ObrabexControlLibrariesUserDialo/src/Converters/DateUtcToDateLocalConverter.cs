namespace Obrabex.ControlLibraries.UserDialogs.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;


    /// <summary>
    /// Converts a DateTime to Date time to display
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class DateUtcToDateLocalConverter : IValueConverter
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
            // Anything that is not a DateTime becomes null. A value of Kind Local is left as it
            // is; Unspecified is treated as UTC.
            return value is DateTime time ? time.ToLocalTime() : (DateTime?)null;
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
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns to UTC for the binding source; a value of Kind Unspecified is treated as
            // local.
            return value is DateTime dateTime ? dateTime.ToUniversalTime() : (DateTime?)null;
        }
    }
}
