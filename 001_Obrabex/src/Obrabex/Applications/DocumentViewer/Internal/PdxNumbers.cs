/*
 * Numeric PDX values parsed from token text with the invariant culture: PdxInteger accepts only a
 * sign and digits, so "1.5" throws FormatException there, while PdxFloat also takes a decimal
 * point, e.g. "-.5" gives -0.5.
 */
namespace Obrabex.Applications.DocumentViewer.Internal
{
    using System.Globalization;

    internal class PdxInteger : PdxNumber
    {
        public PdxInteger(string value)
        {
            Value = long.Parse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        public long Value { get; private set; }
    }

    internal class PdxFloat : PdxNumber
    {
        public PdxFloat(string value)
        {
            Value = double.Parse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        public double Value { get; private set; }
    }
}
