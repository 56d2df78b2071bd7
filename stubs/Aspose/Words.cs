// Stand-in for Aspose.Words (paid, not served here): documents cannot be loaded; members exist only so callers compile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Aspose.Words.Fields;
using Aspose.Words.Loading;
using Aspose.Words.Properties;
using Color = System.Drawing.Color;

namespace Aspose.Words
{
    /// <summary>
    /// SetLicense here only rejects a null stream and reads nothing from it, unlike Aspose.Words,
    /// which loads and checks the licence.
    /// </summary>
    public class License : LicenseBase { }
    public class IncorrectPasswordException : Exception { }
    public enum LoadFormat { Auto, Doc, Dot, Docx, Docm, Dotx, Dotm, Rtf, Odt, Ott, Mhtml, Text }
    public enum SaveFormat { Doc, Dot, Docx, Docm, Dotm, Rtf, Odt, Pdf, Xps }
    public enum NodeType { Any, Shape, Paragraph, HeaderFooter, Run, FieldStart, FieldSeparator }
    public enum HeaderFooterType { HeaderEven, HeaderPrimary, FooterEven, FooterPrimary, HeaderFirst, FooterFirst }
    public enum ParagraphAlignment { Left, Center, Right }
    public enum BorderType { Bottom, Left, Right, Top }
    public enum LineStyle { None }
    public enum TextureIndex { TextureNone }
    public enum PaperSize { A4, Letter, Legal }

    public class Node
    {
        public virtual NodeType NodeType => throw StandIn.No();
        public Document Document => throw StandIn.No();
        public Node NextSibling => throw StandIn.No();
        public Node PreviousSibling => throw StandIn.No();
        public Range Range => throw StandIn.No();
        public virtual string GetText() => throw StandIn.No();
        public void Remove() => throw StandIn.No();
        public Node Clone(bool isCloneChildren) => throw StandIn.No();
    }

    public class CompositeNode : Node
    {
        public IEnumerable GetChildNodes(NodeType nodeType, bool isDeep) => throw StandIn.No();
        public Node AppendChild(Node newChild) => throw StandIn.No();
        public Node PrependChild(Node newChild) => throw StandIn.No();
    }

    public class Document : CompositeNode
    {
        /// <summary>
        /// Both Document constructors throw NotSupportedException here, unlike Aspose.Words, which
        /// loads the document from the stream, detecting its format or taking the LoadFormat and
        /// Password from the load options.
        /// </summary>
        public Document(Stream stream, LoadOptions loadOptions) => throw StandIn.No();
        public Document(Stream stream) => throw StandIn.No();
        public void Save(Stream stream, Saving.SaveOptions saveOptions) => throw StandIn.No();
        public BuiltInDocumentProperties BuiltInDocumentProperties => throw StandIn.No();
        public CustomDocumentProperties CustomDocumentProperties => throw StandIn.No();
        public bool RemovePersonalInformation { get; set; }
        public IEnumerable Sections => throw StandIn.No();
        public StyleCollection Styles => throw StandIn.No();
        public void Save(Stream stream, SaveFormat saveFormat) => throw StandIn.No();
    }

    public class StyleCollection
    {
        public Font DefaultFont => throw StandIn.No();
        public ParagraphFormat DefaultParagraphFormat => throw StandIn.No();
    }

    public class Range
    {
        public string Text => throw StandIn.No();
        public FieldCollection Fields => throw StandIn.No();
    }

    public class FieldCollection
    {
        public int Count => throw StandIn.No();
        public Field this[int index] => throw StandIn.No();
        public void Remove(Field field) => throw StandIn.No();
    }

    public class Section : CompositeNode
    {
        public HeaderFooterCollection HeadersFooters => throw StandIn.No();
        public PageSetup PageSetup => throw StandIn.No();
        public Body Body => throw StandIn.No();
    }

    public class Body : CompositeNode
    {
        public Paragraph FirstParagraph => throw StandIn.No();
    }

    public class Story : CompositeNode
    {
        public Paragraph LastParagraph => throw StandIn.No();
    }

    public class PageSetup
    {
        public double HeaderDistance { get; set; }
        public double FooterDistance { get; set; }
        public double PageHeight { get; set; }
        public double PageWidth { get; set; }
    }

    public class HeaderFooterCollection
    {
        public HeaderFooter this[HeaderFooterType headerFooterType] => throw StandIn.No();
        public void Add(HeaderFooter node) => throw StandIn.No();
    }

    public class HeaderFooter : CompositeNode
    {
        public HeaderFooter(Document doc, HeaderFooterType headerFooterType) => throw StandIn.No();
    }

    public class Paragraph : CompositeNode
    {
        /// <summary>
        /// The HeaderFooter, Paragraph and Run constructors all throw in this stub, unlike
        /// Aspose.Words, where each creates a new node belonging to the given document, ready to be
        /// inserted into it.
        /// </summary>
        public Paragraph(Document doc) => throw StandIn.No();
        public ParagraphFormat ParagraphFormat => throw StandIn.No();
    }

    public class Run : Node
    {
        public Run(Document doc) => throw StandIn.No();
        public string Text { get; set; }
    }

    public class Font
    {
        public Color Color { get; set; }
        public double Size { get; set; }
        public string Name { get; set; }
        public bool Bold { get; set; }
    }

    public class ParagraphFormat
    {
        public ParagraphAlignment Alignment { get; set; }
        public double SpaceAfter { get; set; }
        public double SpaceBefore { get; set; }
        public BorderCollection Borders => throw StandIn.No();
        public Shading Shading => throw StandIn.No();
    }

    public class BorderCollection
    {
        public double DistanceFromText { get; set; }
        public Border this[BorderType borderType] => throw StandIn.No();
    }

    public class Border
    {
        public LineStyle LineStyle { get; set; }
    }

    public class Shading
    {
        public TextureIndex Texture { get; set; }
        public Color BackgroundPatternColor { get; set; }
    }

    public static class ConvertUtil
    {
        public static double InchToPoint(double inches) => inches * 72.0;
    }

    public class DocumentBuilder
    {
        /// <summary>
        /// A DocumentBuilder cannot be created in this stub, so none of its moves or writes can
        /// run; in Aspose.Words it inserts content at a cursor inside the given document.
        /// </summary>
        public DocumentBuilder(Document doc) => throw StandIn.No();
        public Document Document => throw StandIn.No();
        public Font Font => throw StandIn.No();
        public ParagraphFormat ParagraphFormat => throw StandIn.No();
        public Paragraph CurrentParagraph => throw StandIn.No();
        public Story CurrentStory => throw StandIn.No();
        public void MoveToSection(int sectionIndex) => throw StandIn.No();
        public void MoveToHeaderFooter(HeaderFooterType headerFooterType) => throw StandIn.No();
        public void MoveToParagraph(int paragraphIndex, int characterIndex) => throw StandIn.No();
        public void MoveTo(Node node) => throw StandIn.No();
        public void MoveToField(Field field, bool isAfter) => throw StandIn.No();
        public void MoveToDocumentEnd() => throw StandIn.No();
        public Paragraph InsertParagraph() => throw StandIn.No();
        public Field InsertField(string fieldCode, string fieldValue) => throw StandIn.No();
        public void Writeln() => throw StandIn.No();
        public void Writeln(string text) => throw StandIn.No();
    }
}

namespace Aspose.Words.Fields
{
    public class Field
    {
        public FieldStart Start => throw StandIn.No();
        public FieldSeparator Separator => throw StandIn.No();
        public FieldEnd End => throw StandIn.No();
        public string GetFieldCode(bool includeChildFieldCodes) => throw StandIn.No();
    }
    public class FieldStart : Node { public Field GetField() => throw StandIn.No(); }
    public class FieldSeparator : Node { }
    public class FieldEnd : Node { }
}

namespace Aspose.Words.Loading
{
    public enum ResourceLoadingAction { Default, Skip, UserProvided }
    public class ResourceLoadingArgs
    {
        public ResourceLoadingArgs(string uri) => Uri = uri;
        public string Uri { get; }
    }
    public interface IResourceLoadingCallback
    {
        ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args);
    }
    public class LoadOptions
    {
        public LoadFormat LoadFormat { get; set; }
        public string Password { get; set; }
        public IResourceLoadingCallback ResourceLoadingCallback { get; set; }
    }
}

namespace Aspose.Words.Properties
{
    public class DocumentProperty
    {
        public string Name => throw StandIn.No();
        public object Value { get; set; }
    }
    public abstract class DocumentPropertyCollection : IEnumerable<DocumentProperty>
    {
        public DocumentProperty this[string name] => throw StandIn.No();
        public void Remove(string name) => throw StandIn.No();
        public void Clear() => throw StandIn.No();
        /// <summary>
        /// Enumerating document properties throws here instead of yielding the collection's
        /// properties as Aspose.Words does.
        /// </summary>
        public IEnumerator<DocumentProperty> GetEnumerator() => throw StandIn.No();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class BuiltInDocumentProperties : DocumentPropertyCollection
    {
        public string ContentType { get; set; }
    }
    public class CustomDocumentProperties : DocumentPropertyCollection
    {
        public DocumentProperty Add(string name, string value) => throw StandIn.No();
    }
}

namespace Aspose.Words.Drawing
{
    public enum ShapeType { Image, TextPlainText }
    public enum ImageType { Bmp, Jpeg, Png }
    public enum RelativeHorizontalPosition { Page }
    public enum RelativeVerticalPosition { Page }
    public enum WrapType { None, Through }
    public enum VerticalAlignment { Center }
    public enum HorizontalAlignment { Center }

    public class Shape : CompositeNode
    {
        /// <summary>
        /// The Shape constructor throws here, whereas Aspose.Words creates a new shape of the given
        /// type belonging to the document.
        /// </summary>
        public Shape(Document doc, ShapeType shapeType) => throw StandIn.No();
        public string Name { get; set; }
        public bool IsImage => throw StandIn.No();
        public ImageData ImageData => throw StandIn.No();
        public OleFormat OleFormat => throw StandIn.No();
        public TextPath TextPath => throw StandIn.No();
        public Fill Fill => throw StandIn.No();
        public Stroke Stroke => throw StandIn.No();
        public bool AllowOverlap { get; set; }
        public bool BehindText { get; set; }
        public int ZOrder { get; set; }
        public double Rotation { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public WrapType WrapType { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class ImageSize
    {
        public int WidthPixels => throw StandIn.No();
        public int HeightPixels => throw StandIn.No();
    }

    public class ImageData
    {
        public ImageSize ImageSize => throw StandIn.No();
        public ImageType ImageType => throw StandIn.No();
        public string SourceFullName => throw StandIn.No();
        public byte[] ImageBytes => throw StandIn.No();
        public void Save(Stream stream) => throw StandIn.No();
        public void SetImage(Stream stream) => throw StandIn.No();
    }

    public class OleFormat
    {
        public string SourceFullName => throw StandIn.No();
        public string SuggestedFileName => throw StandIn.No();
        public string SuggestedExtension => throw StandIn.No();
        public string ProgId => throw StandIn.No();
        public byte[] GetRawData() => throw StandIn.No();
    }

    public class TextPath
    {
        public string Text { get; set; }
        public string FontFamily { get; set; }
        public double Size { get; set; }
    }

    public class Fill { public Color Color { get; set; } }
    public class Stroke { public Color Color { get; set; } }
}

namespace Aspose.Words.Saving
{
    public abstract class SaveOptions { }
    public class XpsSaveOptions : SaveOptions { }
}
