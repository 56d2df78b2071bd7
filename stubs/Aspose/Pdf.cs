// Stand-in for Aspose.Pdf (paid, not served here): documents cannot be loaded; members exist only so callers compile.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Aspose.Pdf.Text;

namespace Aspose.Pdf
{
    /// <summary>
    /// SetLicense here only rejects a null stream and reads nothing from it, unlike Aspose.Pdf,
    /// which loads and checks the licence.
    /// </summary>
    public class License : LicenseBase { }
    public class InvalidPasswordException : Exception { }
    public enum SaveFormat { Pdf, Xps, Pptx }
    public enum ReturnAction { Continue, Abort }
    public enum VerticalAlignment { None, Top, Center, Bottom }
    public enum HorizontalAlignment { None, Left, Center, Right }

    public class WarningInfo { }
    public interface IWarningCallback { ReturnAction Warning(WarningInfo warning); }
    public class LoadOptions { public IWarningCallback WarningHandler { get; set; } }
    public class XpsLoadOptions : LoadOptions { }
    public abstract class SaveOptions { }
    public class XpsSaveOptions : SaveOptions { }
    public class EpubLoadOptions : LoadOptions { }

    public class Document : IDisposable
    {
        /// <summary>
        /// Every Document constructor throws NotSupportedException in this stub; in Aspose.Pdf this
        /// parameterless one creates an empty document and the others load one from the stream.
        /// </summary>
        public Document() => throw StandIn.No();
        public Document(Stream input, string password) => throw StandIn.No();
        public Document(Stream input, LoadOptions options) => throw StandIn.No();
        public Document(Stream input) => throw StandIn.No();
        public void Save(Stream output, SaveOptions options) => throw StandIn.No();
        public DocumentInfo Info => throw StandIn.No();
        public PageCollection Pages => throw StandIn.No();
        public string Version => throw StandIn.No();
        public PageInfo PageInfo => throw StandIn.No();
        public Forms.Form Form => throw StandIn.No();
        public EmbeddedFileCollection EmbeddedFiles => throw StandIn.No();
        public void Flatten(Forms.Form.FlattenSettings flattenSettings) => throw StandIn.No();
        public void RemoveMetadata() => throw StandIn.No();
        public void Save(Stream output) => throw StandIn.No();
        public void Save(Stream output, SaveFormat format) => throw StandIn.No();
        public void Dispose() { }
    }

    public class DocumentInfo : Dictionary<string, string> { }

    public class PageCollection : List<Page>
    {
        /// <summary>
        /// Add hides List&lt;Page&gt;.Add and throws here, whereas Aspose.Pdf appends a new blank
        /// page to the document and returns it.
        /// </summary>
        public new Page Add() => throw StandIn.No();
    }

    public class PageInfo
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsLandscape { get; set; }
        public MarginInfo Margin { get; set; } = new MarginInfo();
    }

    public class MarginInfo
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public abstract class BaseParagraph { }
    public class Paragraphs : List<BaseParagraph> { }
    public class Image : BaseParagraph { public Stream ImageStream { get; set; } }

    public class Rectangle
    {
        /// <summary>
        /// normalizeCoordinates is ignored in this stub: the corners are stored as given, so new
        /// Rectangle(100, 0, 50, 10, true) has Width 50 - 100 = -50, while Aspose.Pdf reorders the
        /// corners when the flag is true, which would give Width 50.
        /// </summary>
        public Rectangle(double llx, double lly, double urx, double ury, bool normalizeCoordinates) { LLX = llx; LLY = lly; URX = urx; URY = ury; }
        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
        public double Width => URX - LLX;
    }

    public class XForm { public Resources GetResources() => throw StandIn.No(); }
    public class Resources { public IEnumerable<XForm> Forms => throw StandIn.No(); }

    public class Page
    {
        public int Number => throw StandIn.No();
        public Resources Resources => throw StandIn.No();
        public PageInfo PageInfo => throw StandIn.No();
        public Rectangle CropBox { get => throw StandIn.No(); set => throw StandIn.No(); }
        public Paragraphs Paragraphs => throw StandIn.No();
        public Rectangle GetPageRect(bool considerRotation) => throw StandIn.No();
        public void Accept(TextAbsorber visitor) => throw StandIn.No();
        public void Accept(ImagePlacementAbsorber visitor) => throw StandIn.No();
        public void SetPageSize(double width, double height) => throw StandIn.No();
        public void AddStamp(Stamp stamp) => throw StandIn.No();
    }

    public class PageSize
    {
        PageSize(double width, double height) { Width = width; Height = height; }
        public static PageSize A4 => new PageSize(595, 842);
        public static PageSize PageLetter => new PageSize(612, 792);
        public static PageSize PageLegal => new PageSize(612, 1008);
        public double Width { get; }
        public double Height { get; }
        public bool IsLandscape => Width > Height;
    }

    public class Color
    {
        readonly System.Drawing.Color _rgb;
        Color(System.Drawing.Color rgb) => _rgb = rgb;
        public static Color FromRgb(System.Drawing.Color color) => new Color(color);
        public static Color Transparent => new Color(System.Drawing.Color.Transparent);
        public static Color LightGray => new Color(System.Drawing.Color.LightGray);
        public System.Drawing.Color ToRgb() => _rgb;
    }

    public class XImage
    {
        public int Width => throw StandIn.No();
        public int Height => throw StandIn.No();
        public string Name => throw StandIn.No();
        public void Save(Stream stream, ImageFormat format) => throw StandIn.No();
    }

    public class Resolution
    {
        public double X => throw StandIn.No();
        public double Y => throw StandIn.No();
    }

    public class ImagePlacement
    {
        public XImage Image => throw StandIn.No();
        public Resolution Resolution => throw StandIn.No();
        public float Rotation => throw StandIn.No();
    }

    public class ImagePlacementAbsorber
    {
        public IEnumerable<ImagePlacement> ImagePlacements => throw StandIn.No();
    }

    public class FileSpecification
    {
        public string Name => throw StandIn.No();
        public bool IncludeContents => throw StandIn.No();
        public Stream StreamContents => throw StandIn.No();
    }

    public class EmbeddedFileCollection : List<FileSpecification> { }

    public abstract class Stamp
    {
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Opacity { get; set; }
        public double RotateAngle { get; set; }
        public bool Background { get; set; }
        public void setStampId(int id) => throw StandIn.No();
    }

    public class TextStamp : Stamp
    {
        public TextStamp(string value) => throw StandIn.No();
        public TextState TextState => throw StandIn.No();
        public HorizontalAlignment TextAlignment { get; set; }
        public bool WordWrap { get; set; }
        public bool Scale { get; set; }
    }
}

namespace Aspose.Pdf.Forms
{
    public class Field
    {
        public string PartialName => throw StandIn.No();
        public string Value => throw StandIn.No();
    }

    public class Form
    {
        public IEnumerable<Field> Fields => throw StandIn.No();

        public class FlattenSettings
        {
            public bool CallEvents { get; set; }
            public bool HideButtons { get; set; }
            public bool UpdateAppearances { get; set; }
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class Font { }

    public static class FontRepository
    {
        /// <summary>
        /// FindFont throws NotSupportedException here for every name, unlike Aspose.Pdf, which
        /// looks the font up among the installed and registered fonts.
        /// </summary>
        public static Font FindFont(string fontName) => throw StandIn.No();
        public static Font FindFont(string fontName, bool ignoreCase) => throw StandIn.No();
    }

    public class TextState
    {
        public Color ForegroundColor { get; set; }
        public Color BackgroundColor { get; set; }
        public float FontSize { get; set; }
        public Font Font { get; set; }
    }

    public class TextExtractionOptions
    {
        public enum TextFormattingMode { Raw, Pure, Flatten }
        public TextFormattingMode FormattingMode { get; set; }
    }

    public class TextAbsorber
    {
        public TextAbsorber() => throw StandIn.No();
        public TextExtractionOptions ExtractionOptions => throw StandIn.No();
        public string Text => throw StandIn.No();
    }

    public class TextFormattingOptions
    {
        public enum WordWrapMode { NoWrap, ByWords }
        public WordWrapMode WrapMode { get; set; }
    }

    public class TextFragment
    {
        public TextFragment(string text) => throw StandIn.No();
    }

    public class TextParagraph
    {
        public float SubsequentLinesIndent { get; set; }
        public Rectangle Rectangle { get; set; }
        public TextFormattingOptions FormattingOptions => throw StandIn.No();
        public VerticalAlignment VerticalAlignment { get; set; }
        public void AppendLine(TextFragment fragment) => throw StandIn.No();
    }

    public class TextBuilder
    {
        public TextBuilder(Page page) => throw StandIn.No();
        public void AppendParagraph(TextParagraph paragraph) => throw StandIn.No();
    }
}

namespace Aspose.Pdf.Facades
{
    public class PdfContentEditor
    {
        public Document Document => throw StandIn.No();
        public void BindPdf(Stream srcStream) => throw StandIn.No();
        public void BindPdf(Stream srcStream, string password) => throw StandIn.No();
        public void BindPdf(Document srcDoc) => throw StandIn.No();
        public void DeleteStampById(int stampId) => throw StandIn.No();
        public void DeleteStampById(int pageNumber, int stampId) => throw StandIn.No();
    }
}

namespace Aspose.Pdf.Operators
{
    /// <summary>Content-stream operators: none are used; the namespace is imported.</summary>
    public abstract class Operator { }
}
