/*
 * Reads and writes classification data on an Aspose.Words document. SetBanners first strips
 * earlier banner fields and watermark shapes, then writes header and footer banners as DOCPROPERTY
 * fields and the watermark as text-path shapes in every section's headers, and finally records the
 * banners in custom properties. SetStamp replaces the SDX custom properties and the stamp image
 * shape. GetSerializedStamp reads them back in this order: properties, then stamp images, then
 * legacy metadata. The banner code shares one lazily created DocumentBuilder whose cursor
 * persists, so each step moves it explicitly before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Obrabex.Sdx.ClassificationCore;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Properties;
using Obrabex.Sdx.DocumentFormat.Extensions;
using Color = System.Drawing.Color;

namespace Obrabex.Sdx.DocumentFormat.Classification;

internal class WordClassification : IClassifier, IDebugEditText
{
    /// <summary>
    /// Every operation mutates this document in place, and Save writes its current state.
    /// </summary>
    private readonly Document _document;

    private DocumentBuilder? _builder;

    /// <summary>
    /// Created on first use and then reused by banner insertion and removal, so its font and
    /// paragraph settings carry over between calls unless they are reset.
    /// </summary>
    private DocumentBuilder createBuilder() => _builder ??= new DocumentBuilder( _document );

    public WordClassification(Document document)
    {
        _document = document;
    }

    /// <summary>
    /// Removing first makes repeated calls replace banners rather than stack them. A null argument
    /// becomes empty banners, so only removal happens and empty metadata is still written. Each
    /// part whose text is null or empty is skipped.
    /// </summary>
    public void SetBanners(ClassificationBanners? banners, CancellationToken cancel)
    {
        removeBannerAndWatermarks(cancel);

        banners ??= new ClassificationBanners();
        if ( ! string.IsNullOrEmpty(banners.HeaderText) )
        {
            addHeader(banners.HeaderText, banners.HeaderStyle, cancel);
        }
        if ( ! string.IsNullOrEmpty(banners.FooterText) )
        {
            addFooter(banners.FooterText, banners.FooterStyle, cancel);
        }
        if ( ! string.IsNullOrEmpty(banners.WatermarkText) )
        {
            addWatermark(banners.WatermarkText, banners.WatermarkStyle, cancel);
        }

        _document.CustomDocumentProperties.SetBannerMetadata(banners);
    }

    public void Save(string filename, Stream destination)
    {
        // The extension is lowercased and trimmed of dots, so "Report.DOCX" becomes "docx". An
        // unrecognised or missing extension throws NotSupportedException instead of guessing a
        // format.
        string extension = Utils.GetLowercaseExtension(filename).Trim('.');
        // always handle SaveFormat.Auto, as we need control over saving
        switch (extension)
        {
            case "docx":
                _document.Save(destination, SaveFormat.Docx);
                break;
            case "docm":
                _document.Save(destination, SaveFormat.Docm);
                break;
            case "doc":
                _document.Save(destination, SaveFormat.Doc);
                break;
            case "dot":
                _document.Save(destination, SaveFormat.Dot);
                break;
            case "dotm":
                // A dotm name is saved as a macro-enabled template.
                _document.Save(destination, SaveFormat.Dotm);
                break;
            case "pdf":
                _document.Save(destination, SaveFormat.Pdf);
                break;
            case "odt":
                _document.Save(destination, SaveFormat.Odt);
                break;
            case "rtf":
                _document.Save(destination, SaveFormat.Rtf);
                break;
            case "xps":
                _document.Save(destination, SaveFormat.Xps);
                break;
            default:
                throw new NotSupportedException($"File format '{extension}' is not supported");
        }
    }

    /// <summary>
    /// Returns the first stamp found. Custom properties are checked first, then images named
    /// exactly "SW-CLASSIFY-STAMP" in each section, and legacy metadata last. If there is no custom
    /// property collection, it returns null without looking at images.
    /// </summary>
    public string? GetSerializedStamp(GetStampOptions options)
    {
        var doc = _document.CustomDocumentProperties;
        if (doc == null) return null;

        // Values are converted to strings once; the same array feeds both the standard and the
        // legacy lookup.
        var properties = doc.OfType<DocumentProperty>()
            .Select(m => new KeyValuePair<string, string>(m.Name, Utils.Convert( m.Value )))
            .ToArray() ;// array to prevent multiple enumeration

        // check for docx properties
        var standardStamp = Utils.GetStampFromProperties(properties);
        if (standardStamp != null)
        {
            return standardStamp;
        }

        foreach (Section section in _document.Sections)
        {
            // check for a stamp in an image
            var shapes = section.GetChildNodes(NodeType.Shape, true).Cast<Shape>();
            foreach (var shape in shapes)
            {
                if (shape.Name == "SW-CLASSIFY-STAMP" && shape.IsImage)
                {
                    var imgStamp = Utils.GetStampFromPngStream(shape.ImageData?.ImageBytes);
                    // An image is accepted only if its decoded text contains a serialized stamp;
                    // otherwise the search moves on to the next shape.
                    if (imgStamp != null && ClassificationStamp.ContainsSerializedString(imgStamp))
                    {
                        return imgStamp;
                    }
                }
            }

            // final check: look for legacy metadata
        }
        // Reached only when no section held a valid stamp image.
        return Utils.GetStampFromLegacyMetadata(properties);
    }

    /// <summary>
    /// Always clears existing SDX properties and stamp shapes first, so a null stamp simply removes
    /// classification. Both collections are copied to arrays before items are removed, so the live
    /// collections are not changed while they are being enumerated.
    /// </summary>
    public void SetStamp(IClassificationStamp? stamp, SetStampOptions options)
    {
        var properties = _document.CustomDocumentProperties;
        foreach (var kv in properties.OfType<DocumentProperty>().Where( kv => Constants.IsSDXProperty( kv.Name )).ToArray())
        {
            properties.Remove(kv.Name);
        }

        // remove all shapes that have the name
        Shape[] shapes = _document.GetChildNodes( NodeType.Shape, true )
            .Cast<Shape>()
            .ToArray();

        foreach ( Shape shape in shapes )
        {
            if ( shape.Name.Equals( "SW-CLASSIFY-STAMP", StringComparison.OrdinalIgnoreCase ) )
            {
                shape.Remove();
            }
        }
            


        if (stamp != null)
        {
            // Save the stamp in a custom property
            var serialized = stamp.ToSerializedString();

            // Written whenever a stamp is given, whether or not LegacyCompat is set.
            properties.Add( "SW-META-DATA", Utils.GetLegacyMetadataString( stamp ) );

            // Metadata must be less than 254 char, so need to split the serialised stamp into multiple custom properties
            var keyValuePairs = Utils.SplitLength( serialized, "SW-CLASSIFY-STAMP", 250 );
            foreach ( var kv in keyValuePairs )
            {
                properties.Add( kv.Key, kv.Value );
            }

            if (options.HasFlag(SetStampOptions.LegacyCompat))
            {
                // The round-trip "o" format keeps the full UTC timestamp in ISO 8601 form.
                properties.Add( "SW-CLASSIFICATION-DATE", stamp.TimeUtc.ToString( "o" ) );
                if (stamp.Issuer?.User != null)
                    properties.Add( "SW-CLASSIFIED-BY", stamp.Issuer.User );
                properties.Add( "SW-DOC-ID", stamp.Id.ToString() );
            }

            // Create a stamp image that is embedded in the document
            var imageStream = new MemoryStream( Utils.CreatePngStamp( serialized ) );
            // Page-relative position, pass-through wrap, placement behind text and a very low
            // ZOrder keep the image beneath page content. The name is what both the stamp lookup
            // and the stamp removal match on.
            var shape = new Shape(_document, ShapeType.Image)
            {
                AllowOverlap = true,
                BehindText = true,
                ZOrder = -1000,
                Name = "SW-CLASSIFY-STAMP",
                RelativeHorizontalPosition = RelativeHorizontalPosition.Page,
                RelativeVerticalPosition = RelativeVerticalPosition.Page,
                WrapType = WrapType.Through
            };
            
            // Rewinds so SetImage reads the PNG from its first byte.
            imageStream.Position = 0;
            shape.ImageData.SetImage( imageStream );
            
            
            // Insert this shape at the begining of  the document
            foreach (Section section in _document.Sections)
            {
                // Sections with no body or no first paragraph are skipped by the null-conditional
                // calls.
                section.Body?.FirstParagraph?.PrependChild(shape);
            }
            
            
        }


    }

    /// <summary>
    /// A MarginTop of 0 means the default of 0.1 inch, which is 7.2 points. Writing all three
    /// header types puts the banner on first, odd and even pages alike.
    /// </summary>
    private void addHeader(string text, LabelStyle style, CancellationToken cancel)
    {
        // Affects the header in all pages
        foreach (Section sec in _document.Sections)
        {
            sec.PageSetup.HeaderDistance = style.MarginTop != 0 ? style.MarginTop : ConvertUtil.InchToPoint(0.1);
        }

        insertBanner(HeaderFooterType.HeaderPrimary, text, style, cancel);
        insertBanner(HeaderFooterType.HeaderFirst, text, style, cancel);
        insertBanner(HeaderFooterType.HeaderEven, text, style, cancel);
    }

    /// <summary>
    /// Same rule as the header: a MarginBottom of 0 falls back to 7.2 points, and all three footer
    /// types are written.
    /// </summary>
    private void addFooter(string text, LabelStyle style, CancellationToken cancel)
    {
        // Affects the footer in all pages
        foreach (Section sec in _document.Sections)
        {
            sec.PageSetup.FooterDistance = style.MarginBottom != 0 ? style.MarginBottom : ConvertUtil.InchToPoint(0.1);
        }

        insertBanner(HeaderFooterType.FooterPrimary, text, style, cancel);
        insertBanner(HeaderFooterType.FooterFirst, text, style, cancel);
        insertBanner(HeaderFooterType.FooterEven, text, style, cancel);
    }

    /// <summary>
    /// Returns the section's header or footer of this type, creating and attaching an empty one
    /// when the section has none.
    /// </summary>
    private static HeaderFooter createHeaderIfNotExist(Section sec, HeaderFooterType hfType)
    {
        // Header/Footer Types (Defines which part of a section page the header/footer will be shown in)
        HeaderFooter? headerFooter = sec.HeadersFooters[hfType];
        if (headerFooter == null)
        {
            headerFooter = new HeaderFooter(sec.Document, hfType);
            sec.HeadersFooters.Add(headerFooter);
        }

        return headerFooter;
    }

    /// <summary>
    /// The counter i mirrors the foreach position, because MoveToSection takes an index.
    /// Cancellation is checked once per section.
    /// </summary>
    private void insertBanner(HeaderFooterType hf, string text, LabelStyle style, CancellationToken cancel)
    {
        int i = 0;
        foreach (Section sec in _document.Sections)
        {
            cancel.ThrowIfCancellationRequested();

            var builder = createBuilder();
            var run = new Run(builder.Document);
            builder.MoveToSection(i);
            builder.MoveToHeaderFooter(hf);
            createHeaderIfNotExist(sec, hf);

            switch (hf)
            {
                case HeaderFooterType.HeaderPrimary:
                case HeaderFooterType.HeaderFirst:
                case HeaderFooterType.HeaderEven:
                    builder.MoveToParagraph(0, 0);
                    // A first paragraph whose text is only "\r" is empty. Otherwise a new
                    // paragraph is inserted so the banner does not merge with existing header
                    // text.
                    if (builder.CurrentParagraph.Range.Text != "\r")
                    {
                        builder.InsertParagraph(); // insert additional paragraph for the header
                    }
                        
                    builder.MoveToParagraph(0, 0);
                    run.Text = text;
                    buildBanner(run, builder, style);
                    // The field code names SW-CLASSIFY-HEADER, and removeBannerAndWatermarks looks
                    // for this marker to find old banners. The run text becomes the field's
                    // displayed result.
                    builder.InsertField("DOCPROPERTY SW-CLASSIFY-HEADER \\*MERGEFORMAT", run.Text ?? "");
                    break;
                case HeaderFooterType.FooterPrimary:
                case HeaderFooterType.FooterFirst:
                case HeaderFooterType.FooterEven:
                    builder.MoveTo(builder.CurrentStory.LastParagraph);
                    if (!builder.CurrentParagraph.Range.Text.EndsWith("\r"))
                    {
                        builder.InsertParagraph();
                    }

                    builder.MoveTo(builder.CurrentStory.LastParagraph);
                    run.Text = text;
                    // A line is written when the last paragraph has no previous sibling or that
                    // sibling does not end in "\r", so the banner gets its own line.
                    if (builder.CurrentParagraph.PreviousSibling == null ||
                        !builder.CurrentParagraph.PreviousSibling.Range.Text.EndsWith("\r"))
                    {
                        builder.Writeln(); // Insert an additional line in footer if the text field already contains a newline.
                    }

                    buildBanner(run, builder, style);
                    // SW-CLASSIFY-FOOTER is the marker the removal pass looks for in footers.
                    builder.InsertField("DOCPROPERTY SW-CLASSIFY-FOOTER \\*MERGEFORMAT", run.Text ?? "");
                    break;
            }

            i++;
        }
    }

    /// <summary>
    /// Sets the builder font, which styles the field inserted next, and formats the current
    /// paragraph. Bold is only ever switched on here; the removal pass restores the default bold
    /// value. Any alignment other than Left or Right gives Center.
    /// </summary>
    private static void buildBanner(Run run, DocumentBuilder builder, LabelStyle style)
    {
        Font? fnt = builder.Font;
        fnt.Color = Utils.ParseColor(style.Color, Color.Black);
        fnt.Size = style.FontSize;
        fnt.Name = style.FontFamily;
        if (style.FontWeight == FontWeight.Bold)
        {
            fnt.Bold = true;
        }

        ParagraphAlignment paragraphAlignment = ParagraphAlignment.Center;

        switch (style.ContentAlignment)
        {
            case Alignment.Left:
                paragraphAlignment = ParagraphAlignment.Left;
                break;
            case Alignment.Right:
                paragraphAlignment = ParagraphAlignment.Right;
                break;
        }

        var format = builder.CurrentParagraph.ParagraphFormat;
        format.Alignment = paragraphAlignment;
        // Zero spacing keeps the banner from adding vertical space to the header or footer.
        format.SpaceAfter = format.SpaceBefore = 0;

        if (style.HasBackgroundColor)
        {
            // Borders are turned off, so the shaded background alone forms the coloured band, with
            // 4 points of padding.
            var borders = builder.CurrentParagraph.ParagraphFormat.Borders;
            borders.DistanceFromText = 4;
            borders[BorderType.Left].LineStyle = LineStyle.None;
            borders[BorderType.Right].LineStyle = LineStyle.None;
            borders[BorderType.Top].LineStyle = LineStyle.None;
            borders[BorderType.Bottom].LineStyle = LineStyle.None;

            Shading shading = builder.CurrentParagraph.ParagraphFormat.Shading;
            shading.Texture = TextureIndex.TextureNone;
            shading.BackgroundPatternColor = Utils.ParseColor(style.BackgroundColor, Color.Transparent);
        }
        else
        {
            builder.CurrentParagraph.ParagraphFormat.Shading.BackgroundPatternColor = Color.Transparent;
        }
    }

    /// <summary>
    /// A single shape is configured once. For each section, its size is set from that section's
    /// page, it is placed in a new paragraph, and deep copies go into all three header types.
    /// </summary>
    private void addWatermark(string text, LabelStyle style, CancellationToken cancel)
    {
        // Watermarks should be inserted as shapes on the header (hence header distance affects the watermark)
        // borrowed from http://stackoverflow.com/a/3968951

        // Create a shape object to contain our watermark
        var watermark = new Shape(_document, ShapeType.TextPlainText)
        {
            Name = "SW-CLASSIFY-WATERMARK"
        };

        watermark.TextPath.Text = text;
        if (!string.IsNullOrEmpty(style.FontFamily))
        {
            {
                watermark.TextPath.FontFamily = style.FontFamily;
            }
        }

        watermark.Fill.Color = Color.LightGray;
        watermark.Stroke.Color = Color.LightGray;
        watermark.Rotation = -45;
        watermark.RelativeVerticalPosition = RelativeVerticalPosition.Page;
        watermark.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;

        //Position of watermark in the header to  be set to center if any issue in centering
        watermark.VerticalAlignment = VerticalAlignment.Center;
        watermark.HorizontalAlignment = HorizontalAlignment.Center;
        watermark.WrapType = WrapType.None;
        watermark.BehindText = true;

        // reference: https://stackoverflow.com/questions/38039590/getting-strange-watermark-result-with-aspose-words 
        foreach (Section sec in _document.Sections)
        {
            cancel.ThrowIfCancellationRequested();
            // Page diagonal minus half the page height. Example: a 612x792 point page gives
            // sqrt(792² + 612²) ≈ 1000.9, minus 396, ≈ 605 points.
            watermark.Width = Math.Sqrt(Math.Pow(sec.PageSetup.PageHeight, 2) + Math.Pow(sec.PageSetup.PageWidth, 2)) -
                              sec.PageSetup.PageHeight / 2; // Diagonal height
            // Only "\r\n" pairs count as line breaks. "A\r\nB" gives 1, so the height is two text
            // sizes.
            int newlineCount = Regex.Matches(text, "\r\n").Count;

            if (newlineCount.Equals(0))
            {
                watermark.Height = watermark.TextPath.Size;
            }
            else
            {
                watermark.Height = watermark.TextPath.Size * (newlineCount + 1);
            }

            // Create a new paragraph and append the watermark to this paragraph.
            var watermarkPara = new Paragraph(_document);
            watermarkPara.AppendChild(watermark);

            insertWatermarkInHeader(sec, watermarkPara, HeaderFooterType.HeaderPrimary);
            insertWatermarkInHeader(sec, watermarkPara, HeaderFooterType.HeaderEven);
            insertWatermarkInHeader(sec, watermarkPara, HeaderFooterType.HeaderFirst);
        }
    }

    private static void insertWatermarkInHeader(Section sec, Paragraph watermarkParagraph, HeaderFooterType hfType)
    {
        // Add fall back to default header option
        HeaderFooter headerFooter = createHeaderIfNotExist(sec, hfType);
        // The deep clone gives each header its own copy instead of sharing one paragraph node.
        headerFooter.AppendChild(watermarkParagraph.Clone(true));
    }

    /// <summary>
    /// Deletes every field whose node after the field start contains a banner marker, then deletes
    /// every shape whose name contains the watermark marker.
    /// </summary>
    private void removeBannerAndWatermarks(CancellationToken cancel)
    {
        var builder = createBuilder();
        Font? font = _document.Styles.DefaultFont;
        ParagraphFormat? format = _document.Styles.DefaultParagraphFormat;

        for (int i = 0; i <= _document.Range.Fields.Count; i++)
        {
            cancel.ThrowIfCancellationRequested();
            var field = _document.Range.Fields[i];
            var afterField = field?.Start.NextSibling;

            if (afterField != null)
            {
                if (afterField.Range.Text.Contains("SW-CLASSIFY-FOOTER") ||
                    afterField.Range.Text.Contains("SW-CLASSIFY-HEADER"))
                {
                    // Before the field is deleted, the builder's font and paragraph format are
                    // reset to the document defaults so that banner shading, alignment and spacing
                    // do not remain.
                    builder.MoveToField(field, false);

                    // As we don't have field.Remove anymore, we use this work-around.
                    // This makes the paragraph invisible but it cannot be removed as of Aspose.Words API 15.7.0
                    builder.ParagraphFormat.Shading.BackgroundPatternColor = Aspose.Pdf.Color.Transparent.ToRgb();
                    builder.Font.Size = font.Size;
                    builder.Font.Color = font.Color;
                    builder.Font.Name = font.Name;
                    builder.Font.Bold = font.Bold;
                    builder.ParagraphFormat.SpaceAfter = format.SpaceAfter;
                    builder.ParagraphFormat.SpaceBefore = format.SpaceBefore;
                    builder.ParagraphFormat.Alignment = format.Alignment;

                    _document.Range.Fields.Remove(field);
                    // Removing a field shifts later fields down one index, so the same index is
                    // examined again.
                    i--;
                }
            }
        }

        // look for watermark shapes and remove them
        Shape[] shapes = _document.GetChildNodes(NodeType.Shape, true)
            .Cast<Shape>()
            .Where(shape => shape.Name.Contains("SW-CLASSIFY-WATERMARK")).ToArray();

        foreach (Shape shape in shapes)
        {
            cancel.ThrowIfCancellationRequested();
            // The shapes were gathered into an array first, so removing them does not disturb the
            // query.
            shape.Remove();
        }
    }

    void IDebugEditText.AppendText(string text)
    {
        // Uses its own builder so the shared banner builder's font and position are left
        // untouched. The text goes at the document end as a new 10pt black Arial paragraph.
        var builder = new DocumentBuilder(_document);
        var font = builder.Font;
        font.Size = 10;
        font.Bold = false;
        font.Color = Color.Black;
        font.Name = "Arial";
        builder.MoveToDocumentEnd();
        builder.Writeln(text);
    }


}
