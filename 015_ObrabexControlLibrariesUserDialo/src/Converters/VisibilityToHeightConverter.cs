namespace Obrabex.ControlLibraries.UserDialogs.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter that converts visibility to a GridLength
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    internal class VisibilityToHeightConverter : IValueConverter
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
            // Default is 1 pixel, used when the value is not a Visibility or the parameter is not
            // an integer.
            var gridLength = new GridLength();
         
            if (value is Visibility visible && int.TryParse(parameter as string, out var i))
            {
                // Only Collapsed shrinks the row; Hidden still keeps its height.
                if (visible == Visibility.Collapsed)
                {
                    return new GridLength(0);
                }

                // A parameter of "0" means size to content instead of a zero height.
                if (i == 0)
                {
                    return new GridLength(0, GridUnitType.Auto);
                }

                // Otherwise the parameter is a height in pixels, e.g. "30" gives 30.
                return new GridLength(i);
            }

            return gridLength;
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
            throw new NotImplementedException();
        }
    }
}
