/*
 * One-way WPF converter that shows a byte count as text with a binary-scaled unit. ConvertBack is
 * not supported.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Obrabex.ControlLibraries.PackageProperties.Converters
{
    [ExcludeFromCodeCoverage]
    internal sealed class ByteToReadableConverter : IValueConverter
    {
        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        [DebuggerStepThrough]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed long is read. Anything else, including null or a boxed int, is shown as
            // "0 bytes".
            return GetSizeSuffix((value as long?) ?? 0);
        }

        [DebuggerStepThrough]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string GetSizeSuffix(long value)
        {
            if (value < 0)
            {
                // Negative counts are formatted by their magnitude with a leading minus sign.
                return "-" + GetSizeSuffix(-value);
            }

            if (value == 0)
            {
                return "0 bytes";
            }

            if (value == 1)
            {
                return "1 byte";
            }

            // Below 1024 the exact count is shown with no decimals.
            if (value < 1024)
            {
                return $"{value} bytes";
            }

            const int ByteConversion = 1024;

            // mag is the whole power of 1024, which indexes SizeSuffixes. For example, 1536 gives
            // log ≈ 1.06, so mag is 1 and the divisor is 1L << 10. The result is "1.5 KB" with one
            // decimal and a dot separator.
            var mag = (int)Math.Log(value, ByteConversion);
            var adjustedSize = value / (decimal)(1L << mag * 10);

            return adjustedSize.ToString("N1", CultureInfo.InvariantCulture) + " " + SizeSuffixes[mag];
        }
    }
}
