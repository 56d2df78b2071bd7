/*
 * Inverts a bool into WPF visibility: true collapses an element, false shows it, and ConvertBack
 * reverses this.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.PreviewPane.Converters
{
	/// <summary>
	/// A converter for converting <see cref="bool"/> to <see cref="Visibility"/> but reverse.
	/// </summary>
	internal sealed class BoolToReverseVisibilityConverter : IValueConverter
	{
		/// <inheritdoc/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool b)
			{
				return b ? Visibility.Collapsed : Visibility.Visible;
			}
			// Non-bool input, null included, returns UnsetValue so the binding uses its fallback.
			return DependencyProperty.UnsetValue;
		}

		/// <inheritdoc/>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Visibility v)
			{
				// Only Collapsed gives true; Hidden and Visible both give false.
				return v == Visibility.Collapsed;
			}
			return DependencyProperty.UnsetValue;
		}
	}
}
