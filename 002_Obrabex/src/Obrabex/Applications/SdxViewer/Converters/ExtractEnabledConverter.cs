/*
 * WPF binding converter that shows the extract control only for an open package that has an
 * advanced structure, allows file extraction and is not in secure access mode; otherwise it
 * collapses the control.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obrabex.Libraries.Packages.Models;

namespace Obrabex.Applications.SdxViewer.Converters
{
    internal sealed class ExtractEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is of another type, while null passes
            // through.
            OpenPackageContext package = (OpenPackageContext) value;

            // A null package returns null instead of a Visibility value.
            if (package == null)
            {
                return null;
            }

            return package.IsAdvancedStructure
                   && package.CanExtractFiles
                   && !package.SecureAccess
                       ? Visibility.Visible
                       : Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
