/*
 * Reads and writes a classification stamp in an Aspose PDF document's info dictionary, draws
 * header, footer and watermark banners as text stamps on every page, and saves the document as
 * PDF, PPTX or XPS. The stamp itself lives only in metadata: SetStamp clears every SDX property
 * before writing new ones, and GetSerializedStamp reads them back. Every banner element gets the
 * same stamp id, so SetBanners can first delete all earlier banners through that one id and then
 * draw fresh ones. Banner layout measures text with System.Drawing at screen DPI to size the
 * header and footer backgrounds and the watermark font. The debug text hook appends a new page
 * holding word-wrapped text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Pdf.Text;
using Cancel = System.Threading.CancellationToken;
using PdfSaveFormat = Aspose.Pdf.SaveFormat;
using TextStamp = Aspose.Pdf.TextStamp;
using Alignment = Obrabex.Sdx.ClassificationCore.Alignment;

namespace Obrabex.Sdx.DocumentFormat.Classification
{
    internal class PdfClassification : IClassifier, IDebugEditText
    {
        /// <summary>
        /// Wrapped document that every method reads or changes in place; nothing here disposes it.
        /// </summary>
        private readonly Aspose.Pdf.Document _document;

        public PdfClassification(Aspose.Pdf.Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Returns null when there is no info dictionary or no stamp key. The legacy metadata
        /// fallback runs only when the key exists but its value is not a serialized stamp.
        /// </summary>
        public string GetSerializedStamp(GetStampOptions options)
        {
            Aspose.Pdf.DocumentInfo info = _document.Info;
            if ((info == null) || !info.ContainsKey("SW-CLASSIFY-STAMP"))
            {
                return null;
            }

            if (info.TryGetValue("SW-CLASSIFY-STAMP", out var v))
            {
                string sv = Utils.Convert(v);
                if (ClassificationCore.ClassificationStamp.ContainsSerializedString(sv))
                {
                    return sv;
                }
            }

            // Hands every info entry to the legacy parser as string pairs, with a null key
            // becoming an empty string.
            return Utils.GetStampFromLegacyMetadata(
                info.OfType<System.Collections.DictionaryEntry>().Select(m =>
                    new KeyValuePair<string, string>(m.Key?.ToString() ?? string.Empty, Utils.Convert(m.Value))));
        }

        /// <summary>
        /// The filename only picks the output format from its extension; the bytes go to the
        /// destination stream. For example, "Report.PDF" gives "pdf" and saves as PDF, while
        /// "a.docx" throws NotSupportedException.
        /// </summary>
        public void Save(string filename, Stream destination)
        {
            var extension = Utils.GetLowercaseExtension(filename).Trim('.');
            PdfSaveFormat pdfImageInfo;

            switch (extension)
            {
                case "pptx":
                    pdfImageInfo = PdfSaveFormat.Pptx;
                    break;
                case "pdf":
                    pdfImageInfo = PdfSaveFormat.Pdf;
                    break;
                case "xps":
                    pdfImageInfo = PdfSaveFormat.Xps;
                    break;
                default:
                    throw new NotSupportedException($"File format '{extension}' is not supported");
            }

            _document.Save(destination, pdfImageInfo);
        }

        /// <summary>
        /// A null stamp leaves the document with all SDX properties removed and nothing added.
        /// </summary>
        public void SetStamp(ClassificationCore.IClassificationStamp stamp, SetStampOptions options)
        {
            Aspose.Pdf.DocumentInfo info = _document.Info;

            // ToArray snapshots the matching entries so that removing keys does not change the
            // collection being enumerated.
            foreach (var kv in info.OfType<System.Collections.DictionaryEntry>().Where(kv => ClassificationCore.Constants.IsSDXProperty(kv.Key.ToString())).ToArray())
            {
                info.Remove(kv.Key.ToString());
            }

            if (stamp != null)
            {
                info.Add("SW-CLASSIFY-STAMP", stamp.ToSerializedString());
                info.Add("SW-META-DATA", Utils.GetLegacyMetadataString(stamp));

                // Legacy mode also writes the date in round-trip "o" format, the issuing user only
                // when one is set, and the document id.
                if (options.HasFlag(SetStampOptions.LegacyCompat))
                {
                    info.Add("SW-CLASSIFICATION-DATE", stamp.TimeUtc.ToString("o"));
                    if (stamp.Issuer?.User != null)
                    {
                        info.Add("SW-CLASSIFIED-BY", stamp.Issuer.User);
                    }

                    info.Add("SW-DOC-ID", stamp.Id.ToString());
                }
            }
        }

        /// <summary>
        /// Existing banner stamps are removed first, so repeated calls replace banners instead of
        /// stacking them. A null banners object therefore only clears them. A cancellation part-way
        /// leaves the pages already stamped with their new stamps.
        /// </summary>
        public void SetBanners(ClassificationCore.ClassificationBanners banners, Cancel cancel)
        {
            removeStamps(cancel);

            banners = banners ?? new ClassificationCore.ClassificationBanners();
            if (!string.IsNullOrEmpty(banners.HeaderText))
            {
                addHeader(banners.HeaderText, banners.HeaderStyle, cancel);
            }

            if (!string.IsNullOrEmpty(banners.FooterText))
            {
                addFooter(banners.FooterText, banners.FooterStyle, cancel);
            }

            if (!string.IsNullOrEmpty(banners.WatermarkText))
            {
                addWatermark(banners.WatermarkText, banners.WatermarkStyle, cancel);
            }
        }

        /// <summary>
        /// Builds the full-width strip drawn behind header or footer text. Colors are set only when
        /// the style has a background color, and the callers add the strip only in that case.
        /// </summary>
        private static TextStamp createBackgroundStamp(string text, ClassificationCore.LabelStyle style)
        {
            TextStamp backgroundStamp;

            backgroundStamp = new TextStamp(text);
            if (style.HasBackgroundColor)
            {
                backgroundStamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Utils.ParseColor(style.Color) ?? Color.Black);
                backgroundStamp.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Utils.ParseColor(style.BackgroundColor) ?? Color.Transparent);
            }

            // Same id as all other banner stamps, so removeStamps deletes this strip too.
            backgroundStamp.setStampId(11235813);

            backgroundStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
            backgroundStamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;

            return backgroundStamp;
        }

        private static Size getDrawnTextSize(string value, ClassificationCore.LabelStyle style)
        {
            var font = new System.Drawing.Font(style.FontFamily, (float)style.FontSize);
            var size = System.Windows.Forms.TextRenderer.MeasureText(value, font);
            return new Size(size.Width, size.Height);
        }

        /// <summary>
        /// Reads the horizontal DPI of the screen device context, used to turn measured pixel
        /// widths into points.
        /// </summary>
        private static float getDpiX()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return g.DpiX;
            }
        }

        /// <summary>
        /// Estimates how many lines the text wraps to across the page and gives the strip height
        /// for that many lines. Pixels times 72 over DPI gives points, and dividing by page width
        /// gives a line ratio. Example: 1500 px at 96 DPI is 1125 pt; on a 612 pt page the ratio is
        /// about 1.84, which rounds to 2. That is below 2 + 0.22, so the height is (fontSize +
        /// margin) × 2.
        /// </summary>
        private double calculateBackgroundHeight(string value, ClassificationCore.LabelStyle style, double margin)
        {
            var textSize = getDrawnTextSize(value, style);
            var textWidthPtoPoints = textSize.Width * 72 / getDpiX() / _document.PageInfo.Width;
            var roundedTextWidthPtoPoints = Math.Round(textWidthPtoPoints, MidpointRounding.AwayFromZero);

            // The extra-line threshold is larger for text wider than 1.2 page widths.
            var roundOffMargin = textWidthPtoPoints > 1.2 ? 0.22 : 0.11;

            var fontSize = style.FontSize;

            // The ratio exceeds its rounded value by the threshold only when rounding went down,
            // so one more line is added. Example: 1.15 rounds to 1, and 1.15 ≥ 1.11, so the height
            // is (fontSize + margin) × 2.
            if (textWidthPtoPoints >= roundedTextWidthPtoPoints + roundOffMargin && roundedTextWidthPtoPoints >= 1)
            {
                return (fontSize + margin) * (roundedTextWidthPtoPoints += 1);
            }
            else if (roundedTextWidthPtoPoints > 1)
            {
                return (fontSize + margin) * (roundedTextWidthPtoPoints);
            }

            // Text of about one line or less, such as a ratio of 0.5 that rounds away from zero to
            // 1, gets the font size plus the margin above and below.
            return fontSize + (margin * 2);
        }
        private static Aspose.Pdf.HorizontalAlignment pdfTextAlignment(Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Left: return Aspose.Pdf.HorizontalAlignment.Left;
                case Alignment.Right: return Aspose.Pdf.HorizontalAlignment.Right;
                default: return Aspose.Pdf.HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// Shared text styling for header and footer: the stamp wraps within its width instead of
        /// being scaled to fit.
        /// </summary>
        private static void setStampStyle(TextStamp stamp, ClassificationCore.LabelStyle style, int stampId)
        {
            var alignment = style.ContentAlignment;
            var color = style.Color;
            var fontFamily = style.FontFamily;

            stamp.TextAlignment = pdfTextAlignment(alignment);
            stamp.TextState.FontSize = (float)style.FontSize;
            stamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Utils.ParseColor(color) ?? Color.Black);
            stamp.TextState.Font = getPdfStampFont(fontFamily);
            stamp.WordWrap = true;
            stamp.Scale = false;
            stamp.setStampId(stampId);
        }

        private void addHeader(string text, ClassificationCore.LabelStyle style, Cancel cancel)
        {
            TextStamp headerStamp;

            headerStamp = new TextStamp(text);
            setStampStyle(headerStamp, style, 11235813);
            headerStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
            headerStamp.TopMargin = 5;
            // Header text spans the document's default page width, while the background strip
            // takes each page's own width inside the loop.
            headerStamp.Width = _document.PageInfo.Width;

            var backgroundStamp = createBackgroundStamp(text, style);
            backgroundStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
            backgroundStamp.Height = calculateBackgroundHeight(text, style, headerStamp.TopMargin);

            foreach (Aspose.Pdf.Page page in _document.Pages)
            {
                cancel.ThrowIfCancellationRequested();

                backgroundStamp.Width = page.GetPageRect(true).Width;

                if (style.HasBackgroundColor)
                {
                    // The background strip is added before the text stamp on each page.
                    page.AddStamp(backgroundStamp);
                }

                page.AddStamp(headerStamp);
            }
        }

        private void addFooter(string text, ClassificationCore.LabelStyle style, Cancel cancel)
        {
            TextStamp footerStamp;

            footerStamp = new TextStamp(text);
            // Footer mirrors the header but anchors both stamps to the bottom edge.
            setStampStyle(footerStamp, style, 11235813);
            footerStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
            footerStamp.BottomMargin = 5;
            footerStamp.Width = _document.PageInfo.Width;

            var backgroundStamp = createBackgroundStamp(text, style);
            backgroundStamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Bottom;
            backgroundStamp.Height = calculateBackgroundHeight(text, style, footerStamp.BottomMargin);

            foreach (Aspose.Pdf.Page page in _document.Pages)
            {
                cancel.ThrowIfCancellationRequested();
                backgroundStamp.Width = page.GetPageRect(true).Width;
                // Keeps the footer strip just off the page's bottom edge.
                backgroundStamp.BottomMargin = 0.1;

                if (style.HasBackgroundColor)
                {
                    page.AddStamp(backgroundStamp);
                }

                page.AddStamp(footerStamp);
            }
        }

        /// <summary>
        /// Deletes the stamps carrying the shared banner id, checking for cancellation once per
        /// page.
        /// </summary>
        private void removeStamps(Cancel cancel)
        {
            var editor = new Aspose.Pdf.Facades.PdfContentEditor();
            editor.BindPdf(_document);

            for (int i = 1; i <= _document.Pages.Count; i++)
            {
                cancel.ThrowIfCancellationRequested();

                editor.DeleteStampById(11235813);
            }
        }

        /// <summary>
        /// FindFont throws when a font is missing, so each name is tried in turn: the requested
        /// one, then Calibri, Arial and Helvetica. Courier is used if all of them fail.
        /// </summary>
        private static Aspose.Pdf.Text.Font getPdfStampFont(string fontName)
        {
            Aspose.Pdf.Text.Font font;
            foreach (var attemptFontName in new[] { fontName, "Calibri", "Arial", "Helvetica" })
            {
                try
                {
                    font = FontRepository.FindFont(attemptFontName, false);
                }
                catch (Exception)
                {
                    continue;
                }

                return font;
            }

            return FontRepository.FindFont("Courier");
        }

        /// <summary>
        /// The page diagonal, the widest line the rotated watermark can span. Example: 612 × 792
        /// gives about 1000.9.
        /// </summary>
        private static double getWatermarkWidth(float width, float height)
        {
            return Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
        }

        /// <summary>
        /// Angle of the page diagonal, converted from radians to degrees. The halves cancel, so 612
        /// × 792 gives atan(792/612), about 52.3°.
        /// </summary>
        private static double setWatermarkAngle(float width, float height)
        {
            return Math.Atan((height * 0.5f) / (width * 0.5f)) * 57.2957795130823204750996473131;
        }

        /// <summary>
        /// Starts at 126 and lowers the size one step at a time until the measured text width fits
        /// the given width. The first size that fits is returned.
        /// </summary>
        private static int resizeFont(string str, string fontFamily, double watermarkWidth)
        {
            if (string.IsNullOrEmpty(fontFamily))
            {
                throw new ArgumentNullException(fontFamily, "Font Family can not be null or empty");
            }

            var fontSize = 126;
            while (true)
            {
                var font = new System.Drawing.Font(new System.Drawing.FontFamily(fontFamily), (float)fontSize);
                if (System.Windows.Forms.TextRenderer.MeasureText(str, font).Width <= watermarkWidth)
                {
                    break;
                }

                fontSize--;
            }
            return fontSize;
        }

        private void addWatermark(string text, ClassificationCore.LabelStyle style, Cancel cancel)
        {
            // A semi-transparent stamp centered on the page; it is rotated along the diagonal for
            // each page inside the loop.
            TextStamp textStamp = new TextStamp(text)
            {
                Background = false,
                HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center,
                VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center,
                Opacity = 0.2
            };
            textStamp.setStampId(11235813);
            textStamp.TextState.Font = getPdfStampFont(style.FontFamily);

            if (style.HasBackgroundColor)
            {
                textStamp.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Utils.ParseColor(style.Color) ?? Color.Black);
                textStamp.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Utils.ParseColor(style.BackgroundColor) ?? Color.Transparent);
            }
            else
            {
                // Without a background color the watermark ignores the style's text color and uses
                // light gray.
                textStamp.TextState.ForegroundColor = Aspose.Pdf.Color.LightGray;
            }

            foreach (Aspose.Pdf.Page pdfPage in _document.Pages)
            {
                cancel.ThrowIfCancellationRequested();

                // Angle and font size are worked out per page because pages can differ in size.
                float pdfPageWidth = Convert.ToSingle(pdfPage.PageInfo.Width);
                float pdfPageHeight = Convert.ToSingle(pdfPage.PageInfo.Height);

                double watermarkWidth = getWatermarkWidth(pdfPageWidth, pdfPageHeight);

                textStamp.RotateAngle = setWatermarkAngle(pdfPageWidth, pdfPageHeight);
                textStamp.TextState.FontSize = resizeFont(text, style.FontFamily, watermarkWidth);

                pdfPage.AddStamp(textStamp);
            }
        }

        /// <summary>
        /// Always adds a new last page instead of writing onto an existing one.
        /// </summary>
        void IDebugEditText.AppendText(string text)
        {
            Aspose.Pdf.Page page = _document.Pages.Add();

            TextFragment textFragment1 = new TextFragment(text);

            // create TextParagraph object
            TextParagraph paragraph = new TextParagraph();
            // set subsequenches lines indent
            paragraph.SubsequentLinesIndent = 20F;

            // set position
            paragraph.Rectangle = new Aspose.Pdf.Rectangle(page.CropBox.LLX + 10, page.CropBox.LLY + 10,
                page.CropBox.URX - 20, page.CropBox.URY - 20, true);

            // Long text wraps at word boundaries inside the paragraph rectangle.
            paragraph.FormattingOptions.WrapMode = TextFormattingOptions.WordWrapMode.ByWords;

            paragraph.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Top;
            // append the fragment to paragraph
            paragraph.AppendLine(textFragment1);

            // The builder writes the paragraph onto the newly added page.
            TextBuilder builder1 = new TextBuilder(page);

            // use Paragraph for output
            builder1.AppendParagraph(paragraph);
        }
    }
}
