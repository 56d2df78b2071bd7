/*
 * Internal helpers: a null-or-empty string test, a color written as six hex RGB digits with alpha
 * dropped, and millimetres scaled to points.
 */
using System.Drawing;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.DocumentFormat.Formats;

namespace Obrabex.Sdx.DocumentFormat.Extensions
{
	internal static class InternalExtensions
	{
		public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

		public static string ArgbToString(this Color color) => string.Format("{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);

		/// <summary>
		/// Scales by 2.85, so 10 mm gives 28.5.
		/// </summary>
		public static double MillimetersToPoints(this int millimeters) => millimeters * 2.85;
	}
}
