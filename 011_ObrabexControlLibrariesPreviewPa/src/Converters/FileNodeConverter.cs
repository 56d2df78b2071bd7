/*
 * Wraps each file node with its type description and large icon from IconHelper for display in an
 * item control, and ConvertBack unwraps the nodes again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.Utilities;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PreviewPane.Converters
{
	/// <summary>
	/// Converter used to map instances of <see cref="IFileNode"/> to a type
	/// that can be bound to an item control object.
	/// </summary>
	[ValueConversion(typeof(IEnumerable<FileNodeWithIcon>), typeof(IEnumerable<IFileNode>))]
	internal sealed class FileNodeConverter : IValueConverter
	{
		/// <inheritdoc/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value that is not an IEnumerable<IFileNode> throws InvalidCastException here; null
			// passes and returns null.
			var files = (IEnumerable<IFileNode>)value;
			if (files == null)
			{
				return null;
			}

			// The list is built eagerly, so each icon is looked up once per conversion.
			var items = new List<FileNodeWithIcon>();
			foreach (var file in files)
			{
				items.Add(new FileNodeWithIcon
				{
					FileNode = file,
					TypeDescription = IconHelper.GetFileType(file.Name),
					Icon = IconHelper.ToBitmapSource(IconHelper.GetFileIcon(file.Name, IconHelper.IconSize.Large, false).ToBitmap())
				});
			}
			return items;
		}

		/// <inheritdoc/>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is IEnumerable<object> list)
			{
				// Elements that are not FileNodeWithIcon become null entries, which keeps the
				// list's length and order.
				return list.Select(e => (e as FileNodeWithIcon)?.FileNode).ToList();
			}
			return null;
		}
	}
}
