// Stand-in for Aspose.Cells (paid, not served here): workbooks cannot be loaded; members exist only so callers compile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Aspose.Cells.Drawing;
using Aspose.Cells.Properties;

namespace Aspose.Cells
{
    public class License : LicenseBase { }
    public enum ExceptionType { IncorrectPassword }
    /// <summary>
    /// Code throws here; in Aspose.Cells it returns the ExceptionType of the failure, and the real
    /// enum has many more members than IncorrectPassword.
    /// </summary>
    public class CellsException : Exception { public ExceptionType Code => throw StandIn.No(); }
    [Flags] public enum LoadDataFilterOptions { None = 0, VBA = 0x1, All = 0x7fffffff }
    public enum LoadFormat { Auto, Ods }
    public enum SaveFormat { CSV, Xlsx, Xlsm, Xltx, Xlsb, Excel97To2003, Pdf, Ods, Xps, Tsv }
    public enum VisibilityType { Visible, Hidden, VeryHidden }
    public enum HeaderFooterCommandType { Text }
    public enum PageOrientationType { Landscape, Portrait }
    public enum PaperSizeType { PaperLetter = 1, PaperLegal = 5, PaperA4 = 9 }
    public enum FileFormatType { Unknown, Excel97To2003, Excel3, Excel4, Excel4Workbook, ExcelTemplate, Msg, MarkDown, Sql }

    /// <summary>
    /// The options are ignored here; the real LoadFilter keeps them to decide which workbook parts
    /// are loaded.
    /// </summary>
    public class LoadFilter { public LoadFilter(LoadDataFilterOptions options) { } }

    public class LoadOptions
    {
        public LoadOptions() { }
        /// <summary>
        /// The format is ignored here, while the real constructor sets LoadOptions.LoadFormat.
        /// </summary>
        public LoadOptions(LoadFormat loadFormat) { }
        public string Password { get; set; }
        public LoadFilter LoadFilter { get; set; }
    }

    public class PdfSaveOptions
    {
        public bool CalculateFormula { get; set; }
        public bool IgnoreError { get; set; }
    }

    public class Workbook : IDisposable
    {
        public Workbook(Stream stream, LoadOptions loadOptions) => throw StandIn.No();
        public Workbook(Stream stream) => throw StandIn.No();
        public BuiltInDocumentPropertyCollection BuiltInDocumentProperties => throw StandIn.No();
        public CustomDocumentPropertyCollection CustomDocumentProperties => throw StandIn.No();
        public WorksheetCollection Worksheets => throw StandIn.No();
        public Style DefaultStyle => throw StandIn.No();
        public Style CreateStyle() => throw StandIn.No();
        public void Save(Stream stream, SaveFormat saveFormat) => throw StandIn.No();
        public void Save(Stream stream, PdfSaveOptions saveOptions) => throw StandIn.No();
        /// <summary>
        /// Dispose does nothing here; the real Workbook releases its resources.
        /// </summary>
        public void Dispose() { }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet this[string name] => throw StandIn.No();
        public Worksheet Add(string sheetName) => throw StandIn.No();
    }

    public class Worksheet
    {
        public string Name => throw StandIn.No();
        public VisibilityType VisibilityType => throw StandIn.No();
        public Cells Cells => throw StandIn.No();
        public PageSetup PageSetup => throw StandIn.No();
        public List<OleObject> OleObjects => throw StandIn.No();
        public ShapeCollection Shapes => throw StandIn.No();
        public void AutoFitColumns() => throw StandIn.No();
        public void AutoFitRows() => throw StandIn.No();
    }

    public class Cells : IEnumerable
    {
        public List<Row> Rows => throw StandIn.No();
        public List<Column> Columns => throw StandIn.No();
        public int MaxDataRow => throw StandIn.No();
        public Cell this[int row, int column] => throw StandIn.No();
        public IEnumerator GetEnumerator() => throw StandIn.No();
    }

    public class Row { public bool IsHidden => throw StandIn.No(); }
    public class Column
    {
        public bool IsHidden => throw StandIn.No();
        public double Width { get; set; }
    }

    public class Cell
    {
        public object Value { get; set; }
        public string StringValue => throw StandIn.No();
        public void SetStyle(Style style, StyleFlag flag) => throw StandIn.No();
    }

    public class Font
    {
        public System.Drawing.Color Color => throw StandIn.No();
        public int Size => throw StandIn.No();
        public string Name => throw StandIn.No();
        public bool IsBold => throw StandIn.No();
    }

    public class Style
    {
        public Font Font => throw StandIn.No();
        public int Number { get; set; }
    }

    public class StyleFlag { public bool NumberFormat { get; set; } }

    public class HeaderFooterCommand
    {
        public HeaderFooterCommandType Type => throw StandIn.No();
        public string Text => throw StandIn.No();
    }

    public class PageSetup
    {
        public PaperSizeType PaperSize { get; set; }
        public PageOrientationType Orientation { get; set; }
        public string GetHeader(int section) => throw StandIn.No();
        public string GetFooter(int section) => throw StandIn.No();
        public string GetFirstPageHeader(int section) => throw StandIn.No();
        public string GetFirstPageFooter(int section) => throw StandIn.No();
        public string GetEvenHeader(int section) => throw StandIn.No();
        public string GetEvenFooter(int section) => throw StandIn.No();
        public void SetHeader(int section, string headerScript) => throw StandIn.No();
        public void SetFooter(int section, string footerScript) => throw StandIn.No();
        public void SetHeaderPicture(int section, byte[] headerPicture) => throw StandIn.No();
        public HeaderFooterCommand[] GetCommands(string headerFooterScript) => throw StandIn.No();
    }
}

namespace Aspose.Cells.Drawing
{
    public enum MsoDrawingType { Picture }

    public class Shape { public string Name { get; set; } }
    public class Picture : Shape { public byte[] Data => throw StandIn.No(); }

    public class OleObject : Shape
    {
        public string ObjectSourceFullName => throw StandIn.No();
        public FileFormatType FileFormatType => throw StandIn.No();
        public string ProgID => throw StandIn.No();
        public byte[] ObjectData => throw StandIn.No();
    }

    public class ShapeCollection : List<Shape>
    {
        public Shape AddFreeFloatingShape(MsoDrawingType type, int top, int left, int height, int width, byte[] imageData, bool isOriginalSize) => throw StandIn.No();
    }
}

namespace Aspose.Cells.Properties
{
    public class DocumentProperty
    {
        public string Name => throw StandIn.No();
        public object Value => throw StandIn.No();
    }

    public class DocumentPropertyCollection : List<DocumentProperty> { }

    public class BuiltInDocumentPropertyCollection : DocumentPropertyCollection
    {
        public string Author { get; set; }
        public string Category { get; set; }
        public string Comments { get; set; }
        public string Company { get; set; }
        public string ContentStatus { get; set; }
        public string ContentType { get; set; }
        public string Keywords { get; set; }
        public string Manager { get; set; }
        public string NameOfApplication { get; set; }
        public string Subject { get; set; }
        public string Template { get; set; }
        public string Title { get; set; }
    }

    public class CustomDocumentPropertyCollection : DocumentPropertyCollection
    {
        public void Remove(string name) => throw StandIn.No();
        public DocumentProperty Add(string name, string value) => throw StandIn.No();
    }
}

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public SaveFormat SaveFormat { get; set; }
        public bool OnePagePerSheet { get; set; }
    }

    public class WorkbookRender
    {
        public WorkbookRender(Workbook workbook, ImageOrPrintOptions options) => throw StandIn.No();
        public void ToImage(Stream stream) => throw StandIn.No();
    }
}
