/*
 * One-way WPF converter that maps whether a value is a MediaId to a Visibility. The converter
 * parameter, parsed as a bool string, chooses which case is shown.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.PackageProperties.Converters
{
    [ExcludeFromCodeCoverage]
    internal sealed class MediaIdToVisibilityConverter : IValueConverter
    {
        [DebuggerStepThrough]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With "true", a MediaId is Visible and null is Collapsed. "false" swaps the two. A
            // parameter that does not parse, or any other value type, gives Visible.
            if (bool.TryParse(parameter as string, out var force))
            {
                if (value is MediaId)
                {
                    return force ? Visibility.Visible : Visibility.Collapsed;
                }

                if (value == null)
                {
                    return force ? Visibility.Collapsed : Visibility.Visible; 
                }
            }
            
            return Visibility.Visible;
        }

        [DebuggerStepThrough]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
