/*
 * Turns a file name into a large icon image obtained from IconHelper, and returns a blank image if
 * that fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obrabex.ControlLibraries.PreviewPane.Utilities;

namespace Obrabex.ControlLibraries.PreviewPane.Converters
{
	/// <summary>
	/// Converter used to convert file names to icons.
	/// </summary>
	internal sealed class FileNameToIconConverter : IValueConverter
	{
		/// <inheritdoc/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return IconHelper.ToBitmapSource(IconHelper.GetFileIcon(value as string, IconHelper.IconSize.Large, false).ToBitmap());
			}
			catch
			{
				// Any exception yields a 1×1 indexed bitmap whose only palette entry is
				// transparent, so the bound image shows nothing instead of breaking the binding.
				return BitmapSource.Create(1, 1, 96, 96, PixelFormats.Indexed1, new BitmapPalette(new List<Color> { Colors.Transparent }), new byte[] { 0 }, 1);
			}
		}

		/// <inheritdoc/>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
	}
}
