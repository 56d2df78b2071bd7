/*
 * Maps a list of status messages to a Visibility, showing an element only when the list has an
 * entry at the index passed as the converter parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Obrabex.ControlLibraries.Dialogs.Entities;

namespace Obrabex.ControlLibraries.Dialogs.Converters
{
    public class HasValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stats = value as List<StatusMessage>;

            if (stats != null)
            {
                // Parameter "2" with three messages gives 2 >= 2, so Visible; "3" collapses; a
                // non-numeric parameter makes int.Parse throw.
                if (parameter != null && stats.Any() && stats.Count-1 >= int.Parse(parameter.ToString()))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            // Null or any non-list value hides rather than collapses.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
