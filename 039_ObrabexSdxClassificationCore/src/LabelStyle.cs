using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.ClassificationCore
{
    /// <summary>
    /// Style information for a classification label/line/banner
    /// </summary>
    public class LabelStyle
    {
        private const string DefaultFontFamily = "Calibri";
        private const int DefaultFontSize = 12;
        private const string DefaultColor = "#000000";
        private const Alignment DefaultContentAlignment = Alignment.Center;
        /// <summary>
        /// Applied before any caller style, so it supplies the effective defaults. Color reads
        /// "#000" from here rather than DefaultColor, and background "none" makes
        /// HasBackgroundColor false. It ends with ';' so an appended style starts a new pair.
        /// </summary>
        private const string DefaultCss = "content-alignment:center;background-color:none;font-size:12;font-family:Calibri;color:#000;";

        /// <summary>
        /// Default to some standard settings.
        /// </summary>
        public LabelStyle() : this(null) { }

        /// <summary>
        /// Keys are case-insensitive, and a later value for the same key replaces an earlier one,
        /// which is how overrides work.
        /// </summary>
        private readonly Dictionary<string, string> _items = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Overrides for the default styles may be provided as a CSS string
        /// </summary>
        /// <param name="style">css string between 'quotes'</param>
        public LabelStyle(string style)
        {
            Apply(DefaultCss + style);
        }

        /// <summary>
        /// Set properties from a string CSS style
        /// </summary>
        /// <param name="style"></param>
        public void Apply(string style)
        {
            foreach (var kv in (style ?? string.Empty).Split(';'))
            {
                // Splits at the first ':' or '=' only, so "font-family: A:B" keeps "A:B" as the
                // value. A pair without a separator is skipped.
                var p = kv.Trim().Split(new[] { '=', ':' }, 2);
                if (p.Length == 2)
                {
                    _items[p[0].Trim()] = p[1].Trim();
                }
            }
        }

        /// <summary>
        /// Font Family
        /// Default Calibri
        /// </summary>
        public string FontFamily { get { return getStyle("font-family") ?? DefaultFontFamily; } }

        /// <summary>
        /// Font Size
        /// Default 12.
        /// </summary>
        public int FontSize { get { return parseInt(getStyle("font-size")) ?? DefaultFontSize; } }

        /// <summary>
        /// Font Weight (bold)
        /// Default Normal
        /// </summary>
        public FontWeight FontWeight { get { FontWeight f; return Enum.TryParse(getStyle("font-weight"), true, out f) ? f : FontWeight.Normal; } }

        /// <summary>
        /// Color of the font
        /// Default #000
        /// </summary>
        public string Color { get { return getStyle("text-color") ?? getStyle("color") ?? DefaultColor; } }

        /// <summary>
        /// Background color
        /// Default none
        /// </summary>
        public string BackgroundColor { get { return getStyle("background-color") ?? getStyle("background") ?? "#fff"; } }

        /// <summary>
        /// Alignment of the text in the banner/line
        /// </summary>
        public Alignment ContentAlignment { get { Alignment a; return Enum.TryParse(getStyle("content-alignment"), true, out a) ? a : Alignment.Center; } }

        /// <summary>
        /// Alignment of the image (logo) in the banner/line
        /// </summary>
        public Alignment ImageAlignment { get { Alignment a; return Enum.TryParse(getStyle("image-alignment"), true, out a) ? a : Alignment.Center; } }

        /// <summary>
        /// Whether to draw the background color over the whole area, or behind each line/paragraph.
        /// Only used for Header/Footer
        /// </summary>
        public bool HasBackgroundColor { get { return !string.IsNullOrEmpty(BackgroundColor) && !string.Equals("none", BackgroundColor, StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// Margin in points (converted from pixels in style)
        /// </summary>
        public double MarginTop { get { return pixelsToPoints(parseInt(getStyle("margin-top"))) ?? 0; } }
        /// <summary>
        /// Margin in points (converted from pixels in style)
        /// </summary>
        public double MarginBottom { get { return pixelsToPoints(parseInt(getStyle("margin-bottom"))) ?? 0; } }

        /// <summary>
        /// Look up a style key, or null if not set
        /// </summary>
        /// <param name="name">key value</param>
        /// <returns></returns>
        private string getStyle(string name)
        {
            string value;
            return _items.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Take initial number from string
        /// </summary>
        /// <param name="v">string to take from</param>
        /// <returns>first integer of string, or null if not parsed</returns>
        private int? parseInt(string v)
        {
            int r;
            // Takes leading digits only: "14px" gives 14 and "12.5" gives 12. "-3", "px" or a
            // value too large for int give null, so the caller's default applies.
            return v != null && int.TryParse(new string(v.TakeWhile(char.IsDigit).ToArray()), out r) ? r : (int?)null;
        }

        /// <summary>
        /// Convert pixels (96 dpi) to points, from nullable integer
        /// </summary>
        /// <param name="pixel">nullable value of int</param>
        /// <returns>double representing how many points height the pixels are</returns>
        private double? pixelsToPoints(int? pixel)
        {
            // 96 pixels and 72 points per inch give a factor of 0.75, so a margin of "20px"
            // becomes 15 points.
            return pixel.HasValue ? Math.Round(pixel.Value * 0.75, 2) : (double?)null;
        }

    }
}
