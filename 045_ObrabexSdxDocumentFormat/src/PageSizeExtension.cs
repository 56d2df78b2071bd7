using System;
using Aspose.Cells;
using Apw = Aspose.Words;
using Apd = Aspose.Pdf;

namespace Obrabex.Sdx.DocumentFormat
{
    /// <summary>
    /// Helper functions to convert between different Aspose APIs.
    /// </summary>
    public static class PageSizeExtension
    {
        /// <summary>
        /// Convert <see cref="PageSize"/> to <see cref="Apd.PageSize"/>.
        /// </summary>
        /// <param name="size">Page size to convert.</param>
        /// <returns>A <see cref="Aspose.Pdf.PageSize"/>.</returns>
        public static Apd.PageSize ToPdf(this PageSize size)
        {
            // Only A4, Letter and Legal are mapped. A new PageSize member needs a case here, in
            // ToExcel and in ToWord, or it throws.
            switch (size)
            {
                case PageSize.A4: return Apd.PageSize.A4;
                case PageSize.Letter: return Apd.PageSize.PageLetter;
                case PageSize.Legal: return Apd.PageSize.PageLegal;
            }
            // The G format prints the enum member name, or the number for a value with no name.
            throw new NotSupportedException($"Not supported page size [{size:G}]");
        }

        /// <summary>
        /// Convert <see cref="PageSize"/> to <see cref="PaperSizeType"/>.
        /// </summary>
        /// <param name="size">Page size to convert.</param>
        /// <returns>A <see cref="Aspose.Cells.PaperSizeType"/>.</returns>
        public static PaperSizeType ToExcel(this PageSize size)
        {
            // Same three sizes as ToPdf. Any other value throws.
            switch (size)
            {
                case PageSize.A4: return PaperSizeType.PaperA4;
                case PageSize.Letter: return PaperSizeType.PaperLetter;
                case PageSize.Legal: return PaperSizeType.PaperLegal;
            }
            throw new NotSupportedException($"Not supported page size [{size:G}]");
        }

        /// <summary>
        /// Convert <see cref="PageSize"/> to <see cref="Apw.PaperSize"/>.
        /// </summary>
        /// <param name="size">Page size to convert.</param>
        /// <returns>A <see cref="Aspose.Words.PaperSize"/>.</returns>
        public static Apw.PaperSize ToWord(this PageSize size)
        {
            // Same three sizes as ToPdf. Any other value throws.
            switch (size)
            {
                case PageSize.A4: return Apw.PaperSize.A4;
                case PageSize.Letter: return Apw.PaperSize.Letter;
                case PageSize.Legal: return Apw.PaperSize.Legal;
            }
            throw new NotSupportedException($"Not supported page size [{size:G}]");
        }
    }
}
