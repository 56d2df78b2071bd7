using System;
using System.Globalization;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.SecureMail.Converters
{
    /// <summary>
    /// Returns true when the bound value is null and false for any other value, whatever targetType
    /// asks for.
    /// </summary>
    internal sealed class NullToBoolConverter : IValueConverter
    {
        #region Convert
        /// <summary>
        /// Returns whether the source value is null
        /// </summary>
        /// <param name="value">Source value</param>
        /// <param name="targetType">Destination type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture info</param>
        /// <returns>True when the source value is null</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
        #endregion

        #region ConvertBack
        /// <summary>
        /// Doesn't convert bindings back into control values.
        /// Has no implementations
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter; any binding that writes back to its
            // source hits this throw.
            throw new NotImplementedException();
        }
        #endregion
    }
}
