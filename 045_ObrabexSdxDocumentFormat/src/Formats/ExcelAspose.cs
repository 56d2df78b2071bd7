/*
 * Loads a spreadsheet with Aspose.Cells from a stream and exposes it through IDocumentFormat for
 * metadata, text extraction, classification, metadata removal and PDF export. The constructor
 * loads the license once per process, copies the input to memory, reads labels with MsipLabels and
 * loads the workbook without VBA. Every other member works on the loaded `_workbook`. Extract
 * writes worksheet text and recurses into embedded OLE objects through DocumentFormatFactory, and
 * the nested documents write to the same writer. Dispose releases the workbook, and members called
 * after it fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text;
using System.Threading;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Aspose.Cells.Properties;
using Obrabex.Sdx.DocumentFormat.Classification;
using Obrabex.Sdx.DocumentFormat.Extensions;

#pragma warning disable 1591

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    public class ExcelAspose : IDocumentFormat
    {
        Workbook _workbook;
        ExcelClassification _classifier;
        readonly MsipLabels _labels;

        readonly string _contentType;
        /// <summary>
        /// Set up with ExecutionAndPublication, so concurrent constructors apply the license only
        /// once. The license comes from the first embedded resource whose name ends with that
        /// suffix, and First throws if there is none. Lazy caches an exception thrown by its
        /// factory in this mode, so every later LoadLicense call throws it again.
        /// </summary>
        static readonly Lazy<bool> s_init = new Lazy<bool>(() =>
            {
                var asm = Assembly.GetExecutingAssembly();
                using (var s = asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(x => x.EndsWith("Aspose.Total.lic"))))
                {
                    new License().SetLicense(s);
                    return true;
                }
            }, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Reading Value forces the one-time license setup. The constructor calls it, and callers
        /// can also call it to pay the setup cost up front.
        /// </summary>
        public static void LoadLicense()
        {
            var _ = s_init.Value;
        }

        /// <summary>
        /// Holds the ContentType read when the file was loaded, so RemoveMetadata does not change
        /// it.
        /// </summary>
        public string ContentType { get { return _contentType; } }

        /// <summary>
        /// Read only by SaveAsPdf, so it must be set before that call.
        /// </summary>
        public bool AutoFitColumns;
        public bool AutoFitRows;

        readonly string _password;

        public void Dispose()
        {
            if (_workbook != null)
            {
                _workbook.Dispose();
                _workbook = null;
            }
        }

        /// <summary>
        /// Throws InvalidPasswordException when Aspose reports an incorrect password. Any other
        /// load error propagates unchanged. The password is also kept for embedded documents opened
        /// by Extract.
        /// </summary>
        public ExcelAspose(string filename, Stream stream, string password = null, ConvertLoadOptions options = ConvertLoadOptions.None)
        {
            LoadLicense();
            _password = password;
            try
            {
                // A null format (an extension other than the xls family or ods) makes the Workbook
                // use default LoadOptions.
                var loadFmt = getLoadFormat(filename);
                if (_workbook != null) { _workbook.Dispose(); }
                // Keeps every part of the workbook except VBA, so macro code is never loaded.
                const LoadDataFilterOptions filter = LoadDataFilterOptions.All & ~LoadDataFilterOptions.VBA;
                // The same in-memory stream is read first by MsipLabels and then by the Workbook.
                var uStream = Utils.ToMemoryStream(stream);
                _labels = MsipLabels.TryFromStream(uStream);
                _workbook = !loadFmt.HasValue ?
                    new Workbook(uStream, new LoadOptions { Password = password, LoadFilter = new LoadFilter(filter) }) :
                    new Workbook(uStream, new LoadOptions(loadFmt.Value) { Password = password, LoadFilter = new LoadFilter(filter) });
                _contentType = _workbook.BuiltInDocumentProperties.ContentType;
            }
            catch(CellsException x) when (x.Code == ExceptionType.IncorrectPassword) { throw new InvalidPasswordException("Invalid password", x); }
        }

        /// <summary>
        /// Runs lazily, so the workbook is read only while the caller enumerates. Entries come in
        /// this order: built-in properties, custom properties, label metadata, then at most one
        /// "Contains-Hidden" summary.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMetadata()
        {
            foreach (var t in _workbook.BuiltInDocumentProperties)
            {
                yield return new KeyValuePair<string, string>(t.Name, Utils.Convert(t.Value));
            }
            foreach (var t in _workbook.CustomDocumentProperties)
            {
                yield return new KeyValuePair<string, string>(t.Name, Utils.Convert(t.Value));
            }

            if (_labels != null)
            {
                foreach (var prop in _labels.GetMetadata())
                {
                    yield return prop;
                }
            }

            const string c_inc = "Contains-Hidden";
            // Counts hidden items by kind, and only kinds with at least one hit get a key. For
            // example, two hidden sheets and five hidden rows give a value with "Worksheets:2" and
            // "Rows:5" joined by ';'. When nothing is hidden, no summary entry is produced.
            var r = new Dictionary<string, int>();
            foreach (Worksheet worksheet in _workbook.Worksheets)
            {
                if (worksheet.VisibilityType == VisibilityType.Hidden ||
                    worksheet.VisibilityType == VisibilityType.VeryHidden)
                {
                    int t; r["Worksheets"] = r.TryGetValue("Worksheets", out t) ? t + 1 : 1;
                }
                foreach (Row row in worksheet.Cells.Rows)
                {
                    if (row.IsHidden)
                    {
                        int t; r["Rows"] = r.TryGetValue("Rows", out t) ? t + 1 : 1;
                    }
                }
                foreach (Column column in worksheet.Cells.Columns)
                {
                    if (column.IsHidden)
                    {
                        int t; r["Columns"] = r.TryGetValue("Columns", out t) ? t + 1 : 1;
                    }
                }
            }
            if (r.Count > 0)
            {
                yield return new KeyValuePair<string, string>(c_inc, string.Join(";", r.Select(kv => kv.Key + ":" + kv.Value.ToString())));
            }
        }

        /// <summary>
        /// For each sheet, writes a marker line with a tab and the sheet name, then header text,
        /// non-empty cell values one per line, embedded documents, and footer text. Cancellation is
        /// checked per sheet, per OLE object and on every 100th cell, when i is 99, 199 and so on.
        /// </summary>
        public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancellation)
        {
            foreach (Worksheet sheet in _workbook.Worksheets)
            {
                cancellation.ThrowIfCancellationRequested();
                var i = 0;
                textWriter.WriteLine(@"⏺Worksheet" + '\t' + sheet.Name);
                writeHeaderOrFooter(sheet, textWriter, true);
                foreach (Cell cell in sheet.Cells)
                {
                    if (i++ % 100 == 99)
                    {
                        cancellation.ThrowIfCancellationRequested();
                    }
                    var v = cell.Value;
                    if (v == null) { continue; }
                    textWriter.WriteLine(cell.StringValue);
                }

                // Embedded objects are read only when options is non-null and MaxNested is
                // positive. Each nested document receives a clone made by
                // Utils.CloneOptionsReduceNesting.
                if (options != null && options.MaxNested > 0)
                {
                    foreach (OleObject ole in sheet.OleObjects)
                    {
                        cancellation.ThrowIfCancellationRequested();

                        var name = ole.ObjectSourceFullName;
                        // With no source name, the format type's enum name becomes the extension
                        // when it has 3 or 4 characters; for example, Xlsx gives "Unknown.xlsx".
                        // Longer names map through the switch, and unmapped ones leave the name
                        // unset.
                        if (name.IsNullOrEmpty() && ole.FileFormatType != FileFormatType.Unknown)
                        {
                            var match = ole.FileFormatType.ToString();
                            if (match.Length != 3 && match.Length != 4)
                            {
                                switch (ole.FileFormatType)
                                {
                                    case FileFormatType.Excel97To2003:
                                    case FileFormatType.Excel3:
                                    case FileFormatType.Excel4:
                                    case FileFormatType.Excel4Workbook:
                                    case FileFormatType.ExcelTemplate: match = "xls"; break;
                                    case FileFormatType.Msg: match = "msg"; break;
                                    case FileFormatType.MarkDown: match = "md"; break;
                                    case FileFormatType.Sql: match = "sql"; break;
                                    default: match = null; break;
                                }
                            }
                            if(match != null)
                            {
                                name = "Unknown." + match.ToLowerInvariant();
                            }
                        }
                        // A null name skips the object entirely, without a marker line.
                        name = Utils.GetOleFilename(ole.ProgID, name);

                        if (name != null)
                        {
                            // The marker is written even for formats that cannot be opened; only
                            // supported ones are then extracted.
                            textWriter.WriteLine(@"⏺EmbeddedDocument:" + name);
                            if (!DocumentFormatFactory.IsSupported(name)) { continue; }
                            // The object's bytes are wrapped read-only, and the container's
                            // password is also tried on the nested document.
                            using (var mem = new MemoryStream(ole.ObjectData, false))
                            {
                                using (var doc = DocumentFormatFactory.CreateAndLoad(name, mem, _password))
                                {
                                    if (doc == null) { continue; }
                                    doc.Extract(textWriter, Utils.CloneOptionsReduceNesting(options), cancellation);
                                }
                            }
                        }
                    }
                }

                writeHeaderOrFooter(sheet, textWriter, false);
            }
        }

        /// <summary>
        /// Walks the 3×3 grid of first-page, regular and even-page variants, each with three
        /// sections. Only plain text commands are written, so field commands are dropped. Any
        /// exception is swallowed, so a sheet with unreadable headers still has its cells
        /// extracted.
        /// </summary>
        static void writeHeaderOrFooter(Worksheet sheet, TextWriter textWriter, bool header)
        {
            try
            {
                for (int i = 0; i < 3; ++i)
                {
                    for (int j = 0; j < 3; ++j)
                    {
                        var txt = i == 0
                            ? header ? sheet.PageSetup.GetFirstPageHeader(j) : sheet.PageSetup.GetFirstPageFooter(j)
                            : i == 1
                                ? header ? sheet.PageSetup.GetHeader(j) : sheet.PageSetup.GetFooter(j)
                                : header ? sheet.PageSetup.GetEvenHeader(j) : sheet.PageSetup.GetEvenFooter(j);
                        if (txt == null) { continue; }

                        var commands = sheet.PageSetup.GetCommands(txt);
                        if (commands == null) { continue; }
                        foreach (var c in commands)
                        {
                            if (c.Type == HeaderFooterCommandType.Text) { textWriter.WriteLine(c.Text); }
                        }
                    }
                }
            }
            catch { }
        }

        public static bool IsSupported(string filename, Capabilities capabilities = Capabilities.None)
        {
            return ExcelAsposeExtensions.IsSupported(filename, capabilities);
        }

        /// <summary>
        /// Trims the dot and maps xls, xlsx, xlsb and xlsm to Auto so Aspose detects the exact
        /// variant. It maps ods to Ods and returns null for anything else.
        /// </summary>
        static LoadFormat? getLoadFormat(string filename)
        {
            switch (Utils.GetLowercaseExtension(filename).ToLower().Trim('.'))
            {
                case ExcelAsposeExtensions.Xls:
                case ExcelAsposeExtensions.XlsX:
                case ExcelAsposeExtensions.XlsB:
                case ExcelAsposeExtensions.XlsM:
                    return LoadFormat.Auto;
                case ExcelAsposeExtensions.Ods:
                    return LoadFormat.Ods;
            }
            return null;
        }

        /// <summary>
        /// Created on first call and reused after that, bound to the workbook loaded at
        /// construction.
        /// </summary>
        public IClassifier GetClassifier()
        {
            return _classifier ?? (_classifier = new ExcelClassification(_workbook));
        }

        /// <summary>
        /// Blanks the listed built-in properties and drops all custom ones in the in-memory
        /// workbook only. Label entries from `_labels` are still returned by GetMetadata
        /// afterwards.
        /// </summary>
        public void RemoveMetadata()
        {
            var props = _workbook.BuiltInDocumentProperties;
            props.Author = "";
            props.Category = "";
            props.Comments = "";
            props.Company = "";
            props.ContentStatus = "";
            props.ContentType = "";
            props.Keywords = "";
            props.Manager = "";
            props.NameOfApplication = "";
            props.Subject = "";
            props.Template = "";
            props.Title = "";
            _workbook.CustomDocumentProperties.Clear();
        }

        /// <summary>
        /// Changes each sheet in place before rendering: it applies the paper size, optionally
        /// autofits columns, then caps column widths at 120. Rows are autofitted after the cap, so
        /// heights follow the final widths. Formulas are not recalculated and rendering errors are
        /// ignored.
        /// </summary>
        public void SaveAsPdf(Stream str, PageSize pageSize)
        {
            foreach (Worksheet sheet in _workbook.Worksheets)
            {
                sheet.PageSetup.PaperSize = pageSize.ToExcel();
                if (AutoFitColumns)
                {
                    sheet.AutoFitColumns();
                }
                foreach (Column col in sheet.Cells.Columns)
                {
                    if (col.Width > 120.0)
                    {
                        col.Width = 120.0;
                    }
                }
                if (AutoFitRows)
                {
                    sheet.AutoFitRows();
                }
            }
            _workbook.Save(str, new PdfSaveOptions { CalculateFormula = false, IgnoreError = true });
        }
    }
}
