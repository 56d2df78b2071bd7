/*
 * Reads and writes classification data on a presentation held by Aspose.Slides. Banners and a
 * diagonal watermark are drawn as named shapes, and the stamp is stored as custom document
 * properties plus a tiny PNG picture on each master. SetBanners first strips earlier shapes, found
 * by their SW-CLASSIFY names, and then adds header, footer and watermark shapes: on layout slides
 * for PPTX sources, and on the master behind each slide otherwise. GetSerializedStamp reads the
 * stamp back from custom properties first, then from the PNG on the masters, then from legacy
 * metadata. Save maps the target file extension to a save format and writes the whole presentation
 * to a stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Aspose.Slides;
using Aspose.Slides.Export;
using Obrabex.Sdx.ClassificationCore;
using FontFamily = System.Drawing.FontFamily;
using IPPImage = Aspose.Slides.IPPImage;
using PPImage = Aspose.Slides.PPImage;
using ShapeType = Aspose.Slides.ShapeType;

namespace Obrabex.Sdx.DocumentFormat.Classification
{
    /// <summary>
    /// Provides SDX Classification implementation for PowerPoint using Aspose.
    /// </summary>
    internal class PowerPointClassification : IClassifier, IDebugEditText
    {
        /// <summary>
        /// Every method reads or edits this one presentation in place; nothing reaches a stream
        /// until Save is called.
        /// </summary>
        private readonly Presentation _presentation;

        /// <summary>
        /// Initialises a new instance of the <see cref="PowerPointClassification"/> class.
        /// </summary>
        /// <param name="document">Presentation to use.</param>
        public PowerPointClassification(Presentation document)
        {
            _presentation = document;
        }

        /// <summary>
        /// Chooses between the two placement schemes in SetBanners; any source format other than
        /// PPTX takes the else branch.
        /// </summary>
        private bool IsPptx => _presentation.SourceFormat == SourceFormat.PPTX;

        /// <summary>
        /// Sets banners on the current document. This will replace any existing banners on the document.
        /// </summary>
        /// <param name="banners">Banners to set.</param>
        /// <param name="cancel">Cancellation token for the operation.</param>
        public void SetBanners(ClassificationBanners banners, CancellationToken cancel)
        {
            // A null argument is replaced by a new ClassificationBanners, so the text checks below
            // never dereference null.
            banners = banners ?? new ClassificationBanners();

            if (IsPptx)
            {
                // Removal runs before adding so that a repeated call replaces the earlier banners
                // instead of stacking a second set. The added shapes carry the same names the
                // removal looks for.
                removePptxWatermark();
                removePptxBanners(cancel);

                if (!string.IsNullOrEmpty(banners.HeaderText))
                {
                    // Passing true places the banner at the top using MarginTop; the footer call
                    // below passes false and is placed against the bottom edge instead.
                    addPptxBanners(true, banners.HeaderText, banners.HeaderStyle, cancel);
                }

                if (!string.IsNullOrEmpty(banners.FooterText))
                {
                    addPptxBanners(false, banners.FooterText, banners.FooterStyle, cancel);
                }

                if (!string.IsNullOrEmpty(banners.WatermarkText))
                {
                    addPptxWatermark(banners.WatermarkText, banners.WatermarkStyle, cancel);
                }
            }
            else
            {
                // For non-PPTX sources, removal walks each slide's layout and master, which are
                // the same masters the add methods below write to.
                removePptBanners(cancel);
                removePptWatermark();

                if (!string.IsNullOrEmpty(banners.HeaderText))
                {
                    addPptBanners(true, banners.HeaderText, banners.HeaderStyle, cancel);
                }

                if (!string.IsNullOrEmpty(banners.FooterText))
                {
                    addPptBanners(false, banners.FooterText, banners.FooterStyle, cancel);
                }

                if (!string.IsNullOrEmpty(banners.WatermarkText))
                {
                    addPptWatermark(banners.WatermarkText, banners.WatermarkStyle, cancel);
                }
            }
        }

        /// <summary>
        /// Gets the serialized classification stamp from the document.
        /// </summary>
        /// <param name="options">Options describing which keys to use.</param>
        /// <returns>Serialized classification stamp, or <c>null</c> if none was found.</returns>
        public string GetSerializedStamp(GetStampOptions options)
        {
            // Without document properties, null is returned at once, before the picture and legacy
            // fallbacks are tried.
            var docProps = _presentation.DocumentProperties;
            if (docProps == null)
            {
                return null;
            }

            var properties = new List<KeyValuePair<string, string>>();
            // Collects only the custom properties that Constants.IsSDXProperty accepts, converted
            // to strings. This lets a stamp that SetStamp split over several properties be rebuilt
            // by GetStampFromProperties.
            for (var i = 0; i < docProps.CountOfCustomProperties; i++)
            {
                var name = docProps.GetCustomPropertyName(i);
                if (Constants.IsSDXProperty(name))
                {
                    properties.Add(new KeyValuePair<string, string>(name, Utils.Convert(_presentation.DocumentProperties[name])));
                }
            }

            var stamp = Utils.GetStampFromProperties(properties);
            if (stamp != null)
            {
                return stamp;
            }

            // check through the layout slides to see if any of them have the legacy stamp
            foreach (var master in _presentation.Masters)
            {
                // On each master, takes shapes named SW-CLASSIFY-STAMP that are picture frames and
                // reads their image bytes, with null passed along when any link in the chain is
                // missing. It returns the first one that Utils.GetStampFromPngStream turns into a
                // non-null stamp.
                var legacyStamp = Enumerable.Range(0, master.Shapes.Count)
                    .Where(i => master.Shapes[i].Name == "SW-CLASSIFY-STAMP")
                    .Select(i => master.Shapes[i])
                    .OfType<PictureFrame>()
                    .Select(x => x.PictureFormat?.Picture?.Image?.BinaryData)
                    .Select(x => Utils.GetStampFromPngStream(x))
                    .Where(x => x != null)
                    .FirstOrDefault();

                if (legacyStamp != null)
                {
                    return legacyStamp;
                }
            }

            // if that fails, we try our legacy metadata so that we are backwards compatible
            return Utils.GetStampFromLegacyMetadata(properties);
        }

        /// <summary>
        /// Saves the current classified document to the output stream.
        /// </summary>
        /// <param name="filename">New filename of the document. Used to check what format you wish to save the file in.</param>
        /// <param name="destination">Stream to save the file to. Use the file name to decide what format to save.</param>
        /// <exception cref="NotSupportedException">Thrown if file format is not supported.</exception>
        public void Save(string filename, Stream destination)
        {
            // The filename only selects the format, and the data goes to destination. The dot is
            // trimmed from the extension Utils returns so that it can match the bare cases below.
            var extension = Utils.GetLowercaseExtension(filename).Trim('.');

            SaveFormat saveFormat;

            switch (extension)
            {
                case "pdf":
                    saveFormat = SaveFormat.Pdf;
                    break;
                case "xps":
                    saveFormat = SaveFormat.Xps;
                    break;
                case "odp":
                    saveFormat = SaveFormat.Odp;
                    break;
                case "otp":
                    saveFormat = SaveFormat.Otp;
                    break;
                case "pptx":
                    saveFormat = SaveFormat.Pptx;
                    break;
                case "ppt":
                    saveFormat = SaveFormat.Ppt;
                    break;
                case "pps":
                    saveFormat = SaveFormat.Pps;
                    break;
                case "ppsm":
                    saveFormat = SaveFormat.Ppsm;
                    break;
                case "potx":
                    saveFormat = SaveFormat.Potx;
                    break;
                case "potm":
                    saveFormat = SaveFormat.Potm;
                    break;
                default:
                    // Any extension not listed above, including an empty one, throws before
                    // anything is written to destination.
                    throw new NotSupportedException($"File format '{extension}' is not supported");
            }

            _presentation.Save(destination, saveFormat);
        }

        /// <summary>
        /// Sets a classification stamp on the document. This will replace any existing stamps on the document.
        /// </summary>
        /// <param name="stamp">Stamp to set or <c>null</c> to remove existing stamps.</param>
        /// <param name="options">Options describing how to save the stamp.</param>
        public void SetStamp(IClassificationStamp stamp, SetStampOptions options)
        {
            // Names are gathered first and removed in a second loop, because removing by index
            // inside the counting loop would shift later indices and skip properties.
            var keys = new HashSet<string>();
            for (var i = 0; i < _presentation.DocumentProperties.CountOfCustomProperties; ++i)
            {
                var key = _presentation.DocumentProperties.GetCustomPropertyName(i);
                if (key != null && Constants.IsSDXProperty(key))
                {
                    keys.Add(key);
                }
            }

            // remove stamp and legacy stuff from document properties
            foreach (var key in keys)
            {
                _presentation.DocumentProperties.RemoveCustomProperty(key);
            }

            // remove any legacy picture stamps
            foreach (var master in _presentation.Masters)
            {
                // RemoveAt(i--) steps the index back so that the shape moving into position i is
                // still checked.
                for (var i = 0; i < master.Shapes.Count; ++i)
                {
                    if (master.Shapes[i].Name == "SW-CLASSIFY-STAMP")
                    {
                        master.Shapes.RemoveAt(i--);
                    }
                }
            }

            // With a null stamp the method ends here, after clearing the old properties and
            // pictures.
            if (stamp != null)
            {
                var serialized = stamp.ToSerializedString();

                // SW-META-DATA holds the legacy metadata string that GetSerializedStamp falls back
                // to when neither properties nor pictures yield a stamp.
                _presentation.DocumentProperties.SetCustomPropertyValue(
                    "SW-META-DATA", Utils.GetLegacyMetadataString(stamp));

                // Utils.SplitLength breaks the serialized stamp into key/value pairs, using
                // SW-CLASSIFY-STAMP as the base name and 250 as the length. Each pair is stored as
                // its own custom property.
                var splits = Utils.SplitLength(serialized, "SW-CLASSIFY-STAMP", 250);
                foreach (var split in splits)
                {
                    _presentation.DocumentProperties.SetCustomPropertyValue(split.Key, split.Value);
                }

                // Only needed for legacy client read support
                if (options.HasFlag(SetStampOptions.LegacyCompat))
                {
                    // The round-trip "o" format writes the UTC time in a form that can be parsed
                    // back exactly.
                    _presentation.DocumentProperties.SetCustomPropertyValue(
                        "SW-CLASSIFICATION-DATE", stamp.TimeUtc.ToString("o"));

                    // SW-CLASSIFIED-BY is written only when the stamp has an issuer with a user;
                    // otherwise that property stays removed.
                    if (stamp.Issuer?.User != null)
                    {
                        _presentation.DocumentProperties.SetCustomPropertyValue(
                            "SW-CLASSIFIED-BY", stamp.Issuer.User);
                    }

                    _presentation.DocumentProperties.SetCustomPropertyValue(
                        "SW-DOC-ID", stamp.Id.ToString());
                }

                // we will also add a transparent image as a hidden element to the document in all layouts 
                // for legacy communication - this is how that is done.
                foreach (var master in _presentation.Masters)
                {
                    // A new PNG is created for each master, so each picture frame gets its own
                    // image object built from the same serialized text.
                    var png = Utils.CreatePngStamp(serialized);

                    // PPImage is created through reflection with non-public instance binding, and
                    // the PNG is passed as the single constructor argument.
                    var pic = (IPPImage) Activator.CreateInstance(
                        typeof(PPImage), 
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, 
                        null, 
                        new object[] { png }, 
                        null);

                    // A 0.1 by 0.1 frame at the top-left corner keeps the picture in the document
                    // but hardly visible. Its name is what GetSerializedStamp and the removal loop
                    // above search for.
                    var shape = master.Shapes.AddPictureFrame(ShapeType.Rectangle, 0, 0, 0.1F, 0.1F, pic);
                    shape.Name = "SW-CLASSIFY-STAMP";
                }
            }
        }

        private void addPptxBanners(bool isHeader, string text, LabelStyle style, CancellationToken cancel)
        {
            var pres = _presentation;
            // With no masters there is no layout to hold the banner, so nothing is added.
            if (pres.Masters.Count < 1)
            {
                return;
            }

            foreach (var master in pres.Masters.Take(1))
            {
                var size = style.FontSize;
                // The banner is added to the first layout of the first master only, and the loop
                // below clones it onto every other layout. The height is the font size plus 10,
                // for example 22 for a 12 point font.
                var shapes = master.LayoutSlides.Take(1).Select(layoutSlide => layoutSlide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, pres.SlideSize.Size.Width, size + 10));
                // The Select above is lazy, so the single shape is created only when this loop
                // enumerates it.
                foreach (var shape in shapes)
                {
                    cancel.ThrowIfCancellationRequested();
                    buildSlideBanner(shape, isHeader, text, style, pres.SlideSize.Size.Height, pres.SlideSize.Size.Width);
                    // Every layout of every master gets a clone, except layout 0 of master 0,
                    // which already holds the original. Each clone keeps the same Y and full slide
                    // width, and its name gets the master index appended, for example
                    // SW-CLASSIFY-FOOTER2 on master 2. The prefix match in isHeaderOrFooter still
                    // finds such names.
                    for (var j = 0; j < pres.Masters.Count; ++j)
                    {
                        for (var k = 0; k < pres.Masters[j].LayoutSlides.Count; ++k)
                        {
                            if (!(j == 0 && k == 0))
                            {
                                var newBanner = pres.Masters[j].LayoutSlides[k].Shapes.AddClone(shape);
                                newBanner.Y = shape.Y;
                                newBanner.X = 0;
                                newBanner.Name = shape.Name + j;
                                newBanner.Width = pres.SlideSize.Size.Width;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An ordinal prefix match, so cloned banners whose names end in a master index count as
        /// banners too; a null name never matches.
        /// </summary>
        private static bool isHeaderOrFooter(string name)
        {
            return name != null && (
                name.StartsWith("SW-CLASSIFY-HEADER", StringComparison.Ordinal) ||
                name.StartsWith("SW-CLASSIFY-FOOTER", StringComparison.Ordinal));
        }

        /// <summary>
        /// Clears banners at three levels: master shapes, layout shapes, and shapes on the slides
        /// themselves.
        /// </summary>
        private void removePptxBanners(CancellationToken cancel)
        {
            var pres = _presentation;

            foreach (var master in pres.Masters)
            {
                for (var i = 0; i < master.Shapes.Count; ++i)
                {
                    cancel.ThrowIfCancellationRequested();
                    if (isHeaderOrFooter(master.Shapes[i].Name))
                    {
                        master.Shapes.RemoveAt(i--);
                    }
                }

                // some may occur on layout slides too
                foreach (var layoutShapes in master.LayoutSlides.Select(t => t.Shapes))
                {
                    for (var i = 0; i < layoutShapes.Count; ++i)
                    {
                        cancel.ThrowIfCancellationRequested();
                        if (isHeaderOrFooter(layoutShapes[i].Name))
                        {
                            layoutShapes.RemoveAt(i--);
                        }
                    }
                }
            }


            foreach (var slide in pres.Slides)
            {
                // Slide-level shapes are matched by exact name and copied into a list before
                // removal, so the shape collection is not changed while the query enumerates it.
                slide.Shapes
                    .Where(shape =>
                        shape.Name.Equals("SW-CLASSIFY-HEADER") ||
                        shape.Name.Equals("SW-CLASSIFY-FOOTER"))
                    .ToList()
                    .ForEach(x => slide.Shapes.Remove(x));
            }
        }

        private void addPptBanners(bool isHeader, string text, LabelStyle style, CancellationToken cancel)
        {
            var pres = _presentation;
            var size = style.FontSize;

            // A presentation with no slides gets one blank slide on the last master, because
            // banners are placed through each slide's master and would otherwise have nowhere to
            // go.
            if (pres.Slides.Count == 0)
            {
                pres.Slides.AddEmptySlide(pres.LayoutSlides.Add(pres.Masters.Last(), SlideLayoutType.Blank, null));
            }

            // One rectangle is added per slide on that slide's master, so when several slides
            // share a master, that master receives one banner for each of them.
            var shapes = pres.Slides.Select(slide => slide.LayoutSlide.MasterSlide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, pres.SlideSize.Size.Width, size + 10));
            foreach (var shape in shapes)
            {
                cancel.ThrowIfCancellationRequested();
                buildSlideBanner(shape, isHeader, text, style, pres.SlideSize.Size.Height, pres.SlideSize.Size.Width);
            }
        }

        private void removePptBanners(CancellationToken cancel)
        {
            var pres = _presentation;

            // PPT doesnt delete footers like classifications created with PPTX
            if (pres.Slides.Count == 0)
            {
                // The same guard as in addPptBanners, so removal and adding walk the same set of
                // masters.
                pres.Slides.AddEmptySlide(pres.LayoutSlides.Add(pres.Masters.Last(), SlideLayoutType.Blank, null));
            }

            foreach (var slide in pres.Slides)
            {
                var shapes = slide.LayoutSlide.MasterSlide.Shapes;
                for (var i = 0; i < shapes.Count; ++i)
                {
                    cancel.ThrowIfCancellationRequested();
                    if (isHeaderOrFooter(shapes[i].Name))
                    {
                        shapes.RemoveAt(i--);
                    }
                }

                // The layout slide is cleared as well as the master, because the PPTX scheme
                // places banners on layouts.
                shapes = slide.LayoutSlide.Shapes;
                for (var i = 0; i < shapes.Count; ++i)
                {
                    cancel.ThrowIfCancellationRequested();
                    if (isHeaderOrFooter(shapes[i].Name))
                    {
                        shapes.RemoveAt(i--);
                    }
                }

                slide.Shapes
                    .Where(shape =>
                            shape.Name.Equals("SW-CLASSIFY-HEADER") ||
                            shape.Name.Equals("SW-CLASSIFY-FOOTER"))
                    .ToList()
                    .ForEach(x => slide.Shapes.Remove(x));
            }
        }

        /// <summary>
        /// Left and Right map directly; every other Alignment value becomes centred text.
        /// </summary>
        private static TextAlignment ppTextAlignment(Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Left:
                    return TextAlignment.Left;
                case Alignment.Right:
                    return TextAlignment.Right;
                default:
                    return TextAlignment.Center;
            }
        }

        private static void buildSlideBanner(IAutoShape shape, bool isHeader, string text, LabelStyle style, float slideHeight, float slideWidth)
        {
            // An empty text frame supplies the single paragraph and portion that are filled in
            // below at index 0.
            shape.AddTextFrame("");
            shape.Name = isHeader ? "SW-CLASSIFY-HEADER" : "SW-CLASSIFY-FOOTER";
            shape.AlternativeText = shape.Name;

            shape.LineFormat.FillFormat.FillType = FillType.NoFill;

            var fill = shape.FillFormat;
            fill.FillType = FillType.Solid;
            // If ParseColor returns null, the fill falls back to transparent. A transparent
            // colour, compared by ARGB, is then switched to no fill, so an unparseable or
            // transparent background leaves the banner see-through.
            fill.SolidFillColor.Color = Utils.ParseColor(style.BackgroundColor) ?? Color.Transparent;

            if (fill.SolidFillColor.Color.ToArgb() == Color.Transparent.ToArgb())
            {
                fill.FillType = FillType.NoFill;
            }

            var textFrame = shape.TextFrame;
            // Shape autofit lets the rectangle resize to fit its text.
            textFrame.TextFrameFormat.AutofitType = TextAutofitType.Shape;

            var paragraph = textFrame.Paragraphs[0];
            paragraph.ParagraphFormat.Alignment = ppTextAlignment(style.ContentAlignment);

            var portion = paragraph.Portions[0];
            portion.Text = text;

            var font = portion.PortionFormat;
            font.FontHeight = (float)style.FontSize;
            font.LatinFont = new FontData(style.FontFamily);

            font.FillFormat.FillType = FillType.Solid;
            // The text colour falls back to transparent when style.Color cannot be parsed.
            font.FillFormat.SolidFillColor.Color = Utils.ParseColor(style.Color, Color.Transparent);

            // Only Bold is applied; any other weight leaves the boldness setting unchanged.
            if (style.FontWeight == FontWeight.Bold)
            {
                font.FontBold = NullableBool.True;
            }

            // A header sits MarginTop below the top edge. A footer's bottom edge sits MarginBottom
            // above the slide bottom: for example, height 540, shape height 22 and margin 5 give Y
            // = 513.
            if (isHeader)
            {
                shape.Y = (float)style.MarginTop;
            }
            else
            {
                shape.Y = (float)(slideHeight - shape.Height - style.MarginBottom);
            }

            shape.X = 0;
            shape.Width = slideWidth;
        }

        private void addPptxWatermark(string text, LabelStyle style, CancellationToken cancel)
        {
            var pres = _presentation;
            var height = pres.SlideSize.Size.Height;
            var width = pres.SlideSize.Size.Width;
            // The watermark width is the slide diagonal, so a 720 by 540 slide gives 900, letting
            // the rotated text span from corner to corner.
            var watermarkWidth = getWatermarkWidth(width, height);
            // Adds one watermark rectangle, 100 high, to every layout slide of every master.
            foreach (var shape in pres.Masters.SelectMany(master => master.LayoutSlides.Select(layoutSlide => layoutSlide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, watermarkWidth, 100))))
            {
                createWatermark(shape, text, style, width, height);
            }
        }

        private void removePptxWatermark()
        {
            foreach (var slide in _presentation.Masters.SelectMany(master => master.LayoutSlides))
            {
                removeWatermark(slide);
            }
        }

        private void addPptWatermark(string text, LabelStyle style, CancellationToken cancel)
        {
            var pres = _presentation;
            var height = pres.SlideSize.Size.Height;
            var width = pres.SlideSize.Size.Width;
            var watermarkWidth = getWatermarkWidth(width, height);
            // Adds one watermark per slide on that slide's master, checking for cancellation
            // before each one is styled.
            foreach (var shape in pres.Slides.Select(slide => slide.LayoutSlide.MasterSlide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, watermarkWidth, 100)))
            {
                cancel.ThrowIfCancellationRequested();
                createWatermark(shape, text, style, width, height);
            }
        }

        private static float getWatermarkWidth(float width, float height)
        {
            return (float)Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
        }

        private static float setWatermarkAngle(float width, float height)
        {
            // Gives the angle of the diagonal from the horizontal in degrees. Halving both sides
            // leaves the ratio unchanged, so a 720 by 540 slide gives atan(0.75), about 36.87
            // degrees.
            var angle = Math.Atan((height * 0.5F) / (width * 0.5F)) * (180.0F / Math.PI); // Convert radians to degrees
            return (float)angle;
        }

        private static int resizeFont(string text, string fontFamily, double watermarkWidth)
        {
            if (string.IsNullOrEmpty(fontFamily))
            {
                throw new ArgumentNullException(fontFamily, "Font Family can not be null or empty");
            }

            // Starts at 126 and drops by one until the text measured by TextRenderer in this font
            // family fits within watermarkWidth. The first size that fits is returned.
            var fontSize = 126;
            while (true)
            {
                var fontJapaneseMincho = new Font(new FontFamily(fontFamily), fontSize);
                var stringSize = TextRenderer.MeasureText(text, fontJapaneseMincho);
                if (stringSize.Width <= watermarkWidth)
                {
                    break;
                }

                fontSize -= 1;
            }

            return fontSize;
        }

        private static void createWatermark(IAutoShape shape, string text, LabelStyle style, float width, float height)
        {
            shape.AlternativeText = "SW-CLASSIFY-WATERMARK";
            shape.Name = "SW-CLASSIFY-WATERMARK";
            shape.FillFormat.FillType = FillType.NoFill;
            shape.LineFormat.FillFormat.FillType = FillType.NoFill;
            var textFrame = shape.AddTextFrame(text);
            var textFrameFormat = textFrame.TextFrameFormat;
            textFrameFormat.AutofitType = TextAutofitType.Shape;
            textFrameFormat.AnchoringType = TextAnchorType.Center;
            textFrameFormat.CenterText = NullableBool.True;
            textFrameFormat.WrapText = NullableBool.True;
            var portions = textFrame.Paragraphs.SelectMany(paragraph => paragraph.Portions);
            foreach (var portion in portions)
            {
                portion.PortionFormat.FillFormat.FillType = FillType.Solid;
                portion.PortionFormat.FillFormat.SolidFillColor.Color = Color.FromArgb(255, Color.LightGray);
                // Every portion gets the same size, fitted against the value passed in as width,
                // which createWatermark receives as the slide width.
                portion.PortionFormat.FontHeight = resizeFont(text, style.FontFamily, width);
            }

            shape.Rotation = Convert.ToSingle(setWatermarkAngle(width, height)) * -1; //Rotate shape along the slide diagonal (need to be negative to show in correct direction)
            // Centres the shape's bounds on the slide. For example, a slide 720 wide and a shape
            // 900 wide give X = -90.
            shape.X = (width * 0.5F) - (shape.Width * 0.5F);
            shape.Y = (height * 0.5F) - (shape.Height * 0.5F);
        }

        private void removePptWatermark()
        {
            foreach (var slide in _presentation.Slides)
            {
                // Both the layout and its master are checked, since addPptWatermark puts
                // watermarks on masters while the PPTX scheme puts them on layouts.
                removeWatermark(slide.LayoutSlide);
                removeWatermark(slide.LayoutSlide.MasterSlide);
            }
        }

        private static void removeWatermark<T>(T slide) where T : IBaseSlide
        {
            // A shape is removed when its alternative text or its name starts with
            // SW-CLASSIFY-WATERMARK. RemoveAt(i--) rechecks the index the next shape moves into.
            for (var i = 0; i < slide.Shapes.Count; i++)
            {
                if (slide.Shapes[i].AlternativeText.StartsWith("SW-CLASSIFY-WATERMARK") ||
                    slide.Shapes[i].Name.StartsWith("SW-CLASSIFY-WATERMARK"))
                {
                    slide.Shapes.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Adds a slide on the first layout, then writes the current UTC time into its first shape
        /// and the given text into its second. Both are cast to IAutoShape, so that layout must
        /// supply at least two such shapes.
        /// </summary>
        void IDebugEditText.AppendText(string text)
        {
            var slide = _presentation.Slides.AddEmptySlide(_presentation.LayoutSlides[0]);

            ((IAutoShape)slide.Shapes[0]).TextFrame.Text = DateTime.UtcNow.ToString("o");
            ((IAutoShape)slide.Shapes[1]).TextFrame.Text = text;
            ((IAutoShape)slide.Shapes[1]).TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Shape;
        }
    }
}
