/*
 * Maps an LftState to the StandardControls ProgressState, and any other state lands on Default.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Obrabex.ControlLibraries.PreviewPane.Models;
using PreviewPaneProgressState = Obrabex.ControlLibraries.StandardControls.Controls.ProgressState;

namespace Obrabex.ControlLibraries.PreviewPane.Converters
{
	/// <summary>
	/// Converter to turn LftState into Terminal Progress State
	/// </summary>
	internal sealed class LftStateToProgressStateConverter : IValueConverter
	{
		/// <inheritdoc/>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Parsing the ToString text accepts an LftState, its name or a numeric string. On
			// failure, state keeps default(LftState), the enum's zero value, and goes through the
			// same switch.
			_ = Enum.TryParse(value?.ToString(), out LftState state);
			switch (state)
			{
				case LftState.Downloading:
					return PreviewPaneProgressState.Downloading;
				case LftState.Downloaded:
					return PreviewPaneProgressState.Downloaded;
				case LftState.Error:
					return PreviewPaneProgressState.Error;
				// Undefined numeric values parsed from strings also land here.
				default:
					return PreviewPaneProgressState.Default;
			}
		}

		/// <inheritdoc/>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
	}
}
