/*
 * Picks a translucent badge brush for a display name from a fixed seven-color palette, so the same
 * name always gets the same color. Palette brushes are cached in a static dictionary shared by all
 * instances, and an optional integer parameter replaces the alpha.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Obrabex.ControlLibraries.PreviewPane.Extensions;

namespace Obrabex.ControlLibraries.PreviewPane.Converters
{
	/// <summary>
	/// A converter to convert participant display name to badge color.
	/// </summary>
	internal sealed class DisplayNameToBadgeColorConverter : IValueConverter
	{
		private static readonly Color[] s_colors = new Color[]
		{
			Color.FromArgb(150, 0, 159, 227),
			Color.FromArgb(150, 235, 91, 33),
			Color.FromArgb(150, 29, 29, 27),
			Color.FromArgb(150, 118, 184, 42),
			Color.FromArgb(150, 204, 0, 0),
			Color.FromArgb(150, 132, 87, 152),
			Color.FromArgb(150, 5, 43, 72),
		};

		/// <summary>
		/// Holds one brush per palette color, so it never grows past seven entries.
		/// </summary>
		private static readonly Dictionary<Color, SolidColorBrush> _cachedBrushes = new Dictionary<Color, SolidColorBrush>();

		/// <summary>
		/// Default value for badge color.
		/// </summary>
		public static Color Default = s_colors[0];

		/// <inheritdoc/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is string str) || string.IsNullOrEmpty(str))
			{
				// Empty or non-string input gets a new Default-colored brush on each call,
				// bypassing the cache.
				var defaultBrush = new SolidColorBrush(Default);
				defaultBrush.FreezeBrush();
				return defaultBrush;
			}

			// Lowercasing makes the color ignore case, and each character adds 0 to 7. For
			// example, "ab" gives 97%8=1 plus 98%8=2, a sum of 3, and 3%7 picks the fourth color.
			var sum = str.ToLower().Sum(c => c % 8);
			var brush = GetBrush(s_colors[sum % s_colors.Length]);

			if ((parameter != null) && int.TryParse(parameter.ToString(), out int parsed))
			{
				// The parsed alpha goes on a new, uncached brush; values outside 0 to 255 make
				// Convert.ToByte throw an OverflowException.
				brush = new SolidColorBrush(Color.FromArgb(System.Convert.ToByte(parsed, culture), brush.Color.R, brush.Color.G, brush.Color.B));
			}
			brush.FreezeBrush();
			return brush;
		}

		/// <inheritdoc/>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

		private SolidColorBrush GetBrush(Color color)
		{
			if (_cachedBrushes.ContainsKey(color))
			{
				return _cachedBrushes[color];
			}

			var brush = new SolidColorBrush(color);
			_cachedBrushes.Add(color, brush);
			return brush;
		}
	}
}
