/*
 * Lists the five spreadsheet extensions handled by ExcelAspose and decides whether a file name and
 * a capability request can be served. The request may contain only Classification, so asking for
 * anything else fails even for a matching extension.
 */
using System;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Aspose.Cells.Properties;
using Obrabex.Sdx.DocumentFormat.Classification;
using Obrabex.Sdx.DocumentFormat.Extensions;

#pragma warning disable 1591

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class ExcelAsposeExtensions
    {
        public const string Xls = "xls";
        public const string XlsX = "xlsx";
        public const string XlsB = "xlsb";
        public const string XlsM = "xlsm";
        public const string Ods = "ods";

        public const Capabilities SupportedCapabilities = Capabilities.Classification;

        /// <summary>
        /// For example, "Book.XLSX" with Classification returns true, while the same name with any
        /// other flag returns false.
        /// </summary>
        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            var ext = Utils.GetLowercaseExtension(filename).ToLower().Trim('.');
            return (ext == Xls || ext == XlsX || ext == XlsB || ext == XlsM || ext == Ods) && (capabilities & ~SupportedCapabilities) == 0;
        }
    }
}
