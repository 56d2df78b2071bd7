// Stand-in for Aspose.Slides (paid, not served here): presentations cannot be loaded; members exist only so callers compile.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Aspose.Slides.Export;

namespace Aspose.Slides
{
    /// <summary>
    /// SetLicense here only rejects a null stream and reads nothing from it, unlike Aspose.Slides,
    /// which loads and checks the licence.
    /// </summary>
    public class License : LicenseBase { }
    public class InvalidPasswordException : Exception { }
    public enum SourceFormat { Ppt, PPTX, Odp }
    public enum ShapeType { Rectangle }
    public enum SlideLayoutType { Blank }
    public enum FillType { NoFill, Solid }
    public enum TextAutofitType { None, Shape }
    public enum TextAnchorType { Center }
    public enum TextAlignment { Left, Center, Right }
    public enum NullableBool { NotDefined, False, True }

    public class LoadOptions { public string Password { get; set; } }

    public class Presentation : IDisposable
    {
        /// <summary>
        /// Both Presentation constructors throw NotSupportedException in this stub, unlike
        /// Aspose.Slides, which reads the presentation from the stream, using the password in the
        /// load options when one is set.
        /// </summary>
        public Presentation(Stream stream, LoadOptions loadOptions) => throw StandIn.No();
        public Presentation(Stream stream) => throw StandIn.No();
        public SourceFormat SourceFormat => throw StandIn.No();
        public IDocumentProperties DocumentProperties => throw StandIn.No();
        public List<IMasterSlide> Masters => throw StandIn.No();
        public ISlideCollection Slides => throw StandIn.No();
        public IGlobalLayoutSlideCollection LayoutSlides => throw StandIn.No();
        public ISlideSize SlideSize => throw StandIn.No();
        public void Save(Stream stream, SaveFormat format) => throw StandIn.No();
        public void Dispose() { }
    }

    public interface ISlideSize { SizeF Size { get; } }

    public interface IDocumentProperties
    {
        int CountOfCustomProperties { get; }
        object this[string name] { get; }
        string GetCustomPropertyName(int index);
        bool RemoveCustomProperty(string name);
        void SetCustomPropertyValue(string name, string value);
    }

    public interface IBaseSlide { IShapeCollection Shapes { get; } }
    public interface ILayoutSlide : IBaseSlide { IMasterSlide MasterSlide { get; } }
    public interface IMasterSlide : IBaseSlide { IList<ILayoutSlide> LayoutSlides { get; } }
    public interface ISlide : IBaseSlide { ILayoutSlide LayoutSlide { get; } }

    public interface ISlideCollection : IList<ISlide> { ISlide AddEmptySlide(ILayoutSlide layout); }
    public interface IGlobalLayoutSlideCollection : IList<ILayoutSlide> { ILayoutSlide Add(IMasterSlide master, SlideLayoutType layoutType, string layoutName); }

    public interface IShapeCollection : IList<IShape>
    {
        IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height);
        IShape AddPictureFrame(ShapeType shapeType, float x, float y, float width, float height, IPPImage image);
        IShape AddClone(IShape sourceShape);
    }

    public interface IShape
    {
        string Name { get; set; }
        string AlternativeText { get; set; }
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        float Rotation { get; set; }
        ILineFormat LineFormat { get; }
        IFillFormat FillFormat { get; }
    }

    public interface IAutoShape : IShape
    {
        ITextFrame TextFrame { get; }
        ITextFrame AddTextFrame(string text);
    }

    public interface IColorFormat { Color Color { get; set; } }
    public interface IFillFormat { FillType FillType { get; set; } IColorFormat SolidFillColor { get; } }
    public interface ILineFormat { IFillFormat FillFormat { get; } }

    public interface ITextFrameFormat
    {
        TextAutofitType AutofitType { get; set; }
        TextAnchorType AnchoringType { get; set; }
        NullableBool CenterText { get; set; }
        NullableBool WrapText { get; set; }
    }

    public interface ITextFrame
    {
        string Text { get; set; }
        ITextFrameFormat TextFrameFormat { get; }
        IList<IParagraph> Paragraphs { get; }
    }

    public interface IParagraphFormat { TextAlignment Alignment { get; set; } }
    public interface IParagraph { IParagraphFormat ParagraphFormat { get; } IList<IPortion> Portions { get; } }

    public interface IFontData { }
    /// <summary>
    /// The font name is discarded in this stub, whereas Aspose.Slides keeps it as the FontName of
    /// the font data.
    /// </summary>
    public class FontData : IFontData { public FontData(string fontName) { } }

    public interface IPortionFormat
    {
        float FontHeight { get; set; }
        IFontData LatinFont { get; set; }
        IFillFormat FillFormat { get; }
        NullableBool FontBold { get; set; }
    }

    public interface IPortion { string Text { get; set; } IPortionFormat PortionFormat { get; } }

    public interface IPPImage { byte[] BinaryData { get; } }
    public class PPImage : IPPImage
    {
        internal PPImage(byte[] data) => BinaryData = data;
        public byte[] BinaryData { get; }
    }

    public class PictureFillFormat { public ISlidesPicture Picture => throw StandIn.No(); }
    public interface ISlidesPicture { IPPImage Image { get; } }

    public abstract class PictureFrame : IShape
    {
        public PictureFillFormat PictureFormat => throw StandIn.No();
        public string Name { get; set; }
        public string AlternativeText { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Rotation { get; set; }
        public ILineFormat LineFormat => throw StandIn.No();
        public IFillFormat FillFormat => throw StandIn.No();
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Ppt, Pdf, Xps, Pptx, Ppsx, Odp, Pps, Ppsm, Potx, Potm, Otp }
}
