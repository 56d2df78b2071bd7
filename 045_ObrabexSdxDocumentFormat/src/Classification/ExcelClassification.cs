/*
 * Applies classification labels to an Aspose.Cells workbook: labels in the page headers and
 * footers, a header-picture watermark, and a serialized stamp. SetBanners first strips any labels
 * and watermark this class added earlier from every worksheet. It then adds a header, footer or
 * watermark only for texts that are non-empty. Labels are wrapped in Marker so that later calls
 * can find and replace them. SetStamp clears the old stamp properties and shapes before writing
 * new ones, GetSerializedStamp reads them back with fallbacks, and Save writes the workbook in a
 * format chosen by the file extension.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Aspose.Cells;
using Aspose.Cells.Drawing;

using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.DocumentFormat.Extensions;

namespace Obrabex.Sdx.DocumentFormat.Classification
{
  internal class ExcelClassification : IClassifier, IDebugEditText
  {
    /// <summary>
    /// Every method edits this workbook in place, and nothing reaches a stream until Save is
    /// called.
    /// </summary>
    private readonly Workbook _workbook;
    /// <summary>
    /// Opening and closing delimiter of each label this class writes; its length of three is why
    /// the searches below start at start + 3.
    /// </summary>
    private const string Marker = "&1#";

    public ExcelClassification(Workbook document)
    {
      _workbook = document;
    }

    public void SetBanners(ClassificationBanners banners, CancellationToken cancel)
    {
      // Removal runs before anything is added, so repeated calls replace labels instead of
      // stacking them.
      this.removeHeaderFooterWatermark(cancel);
      // A null banners object counts as all texts empty, so the call then only removes.
      banners = banners ?? new ClassificationBanners();
      if (!string.IsNullOrEmpty(banners.HeaderText))
        this.addHeader(banners.HeaderText, banners.HeaderStyle, cancel);
      if (!string.IsNullOrEmpty(banners.FooterText))
        this.addFooter(banners.FooterText, banners.FooterStyle, cancel);
      if (string.IsNullOrEmpty(banners.WatermarkText))
        return;
      this.addWatermark(banners.WatermarkText, banners.WatermarkStyle, cancel);
    }

    public void Save(string filename, Stream destination)
    {
      // The extension has its dots trimmed before matching, so ".xlsx" becomes "xlsx".
      var lowercaseExtension = Utils.GetLowercaseExtension(filename).Trim('.');
      SaveFormat saveFormat;
      switch (lowercaseExtension)
      {
        case "xlsx":
          saveFormat = SaveFormat.Xlsx;
          break;
        case "xlsb":
          saveFormat = SaveFormat.Xlsb;
          break;
        case "xlsm":
          saveFormat = SaveFormat.Xlsm;
          break;
        case "xls":
          saveFormat = SaveFormat.Excel97To2003;
          break;
        case "xps":
          saveFormat = SaveFormat.Xps;
          break;
        case "pdf":
          saveFormat = SaveFormat.Pdf;
          break;
        case "ods":
          saveFormat = SaveFormat.Ods;
          break;
        case "csv":
          saveFormat = SaveFormat.CSV;
          break;
        case "tsv":
          saveFormat = SaveFormat.Tsv;
          break;
        case "xltx":
          saveFormat = SaveFormat.Xltx;
          break;
        // An unsupported extension throws before anything is written to destination.
        default:
          throw new NotSupportedException("File format '" + lowercaseExtension + "' is not supported");
      }
      this._workbook.Save(destination, saveFormat);
    }

    public string GetSerializedStamp(GetStampOptions options)
    {
      var customDocumentProperties = _workbook.CustomDocumentProperties;
      // With no custom property collection the method returns null without looking at the sheet
      // shapes.
      if (customDocumentProperties == null)
        return null;

      var props = customDocumentProperties.Cast<Aspose.Cells.Properties.DocumentProperty>().Select(m => new KeyValuePair<string, string>(m.Name, Utils.Convert(m.Value))).ToArray();
      var result = Utils.GetStampFromProperties(props);
      if (result != null)
        return result;
      // Fallback when the properties hold no stamp: the first sheet whose stamp picture decodes
      // wins. datum is null when the shape is missing or is not a Picture, and that null data is
      // still passed on.
      foreach (var worksheet in _workbook.Worksheets)
      {
        var datum = worksheet.Shapes.Find(f => f.Name == "SW-CLASSIFY-STAMP") as Picture;
        result = Utils.GetStampFromPngStream(datum?.Data);
        if (result != null)
          return result;
      }
      // Last resort: the legacy metadata held in the same properties.
      return Utils.GetStampFromLegacyMetadata(props);
    }

    public void SetStamp(IClassificationStamp stamp, SetStampOptions options)
    {
      var customDocumentProperties = this._workbook.CustomDocumentProperties;
      // ToArray takes a snapshot so that removing properties does not change the collection while
      // it is being enumerated.
      foreach (var property in customDocumentProperties.Cast<Aspose.Cells.Properties.DocumentProperty>().Where(kv => Constants.IsSDXProperty(kv.Name)).ToArray())
        customDocumentProperties.Remove(property.Name);

      // Old stamp shapes are removed from every sheet, so a null stamp just clears the stamp.
      foreach (var workSheet in _workbook.Worksheets)
      {
        var shape = workSheet.Shapes.Find(f => f.Name == "SW-CLASSIFY-STAMP");
        if (shape != null)
          workSheet.Shapes.Remove(shape);
      }

      if (stamp != null)
      {
        var stampSerialized = stamp.ToSerializedString();
        customDocumentProperties.Add("SW-META-DATA", Utils.GetLegacyMetadataString(stamp));

        // Utils.SplitLength splits the serialized stamp with a length of 250, and each key/value
        // pair it returns becomes its own property.
        foreach (var kv in Utils.SplitLength(stampSerialized, "SW-CLASSIFY-STAMP", 250))
          customDocumentProperties.Add(kv.Key, kv.Value);

        if (options.HasFlag(SetStampOptions.LegacyCompat))
        {
          // The "o" format gives a round-trip ISO 8601 timestamp.
          customDocumentProperties.Add("SW-CLASSIFICATION-DATE", stamp.TimeUtc.ToString("o"));
          if (stamp.Issuer?.User != null)
            customDocumentProperties.Add("SW-CLASSIFIED-BY", stamp.Issuer.User);
          customDocumentProperties.Add("SW-DOC-ID", stamp.Id.ToString());
        }

        foreach (var workSheet in _workbook.Worksheets)
        {
          // A fresh PNG is built for each sheet and placed as a 1×1 free-floating picture. It is
          // named so that GetSerializedStamp and the removal step above can find it again.
          var picData = Utils.CreatePngStamp(stampSerialized);
          workSheet.Shapes.AddFreeFloatingShape(MsoDrawingType.Picture, 0, 0, 1, 1, picData, true).Name = "SW-CLASSIFY-STAMP";
        }
      }
    }

    /// <summary>
    /// The suffixes stripped here must match exactly what addWatermark appends to the center
    /// header: two line breaks before "&amp;G" in portrait and eight in landscape.
    /// </summary>
    private void removeHeaderFooterWatermark(CancellationToken cancel)
    {
      foreach (var worksheet in this._workbook.Worksheets)
      {
        cancel.ThrowIfCancellationRequested();
        if (worksheet.PageSetup.Orientation == PageOrientationType.Portrait)
        {
          if (worksheet.PageSetup.GetHeader(1)?.IndexOf("\n\n&G", StringComparison.Ordinal) > -1)
            worksheet.PageSetup.SetHeader(1, worksheet.PageSetup.GetHeader(1).Replace("\n\n&G", string.Empty));
        }
        else if (worksheet.PageSetup.GetHeader(1)?.IndexOf("\n\n\n\n\n\n\n\n&G", StringComparison.Ordinal) > -1)
          worksheet.PageSetup.SetHeader(1, worksheet.PageSetup.GetHeader(1).Replace("\n\n\n\n\n\n\n\n&G", string.Empty));
        // Sections 0, 1 and 2 are the left, center and right parts of the header and footer.
        for (var index = 0; index < 3; ++index)
        {
          worksheet.PageSetup.SetHeader(index, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(index)));
          worksheet.PageSetup.SetFooter(index, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(index)));
        }
      }
    }

    /// <summary>
    /// Removes the marker-wrapped label from the text; null or empty input comes back unchanged.
    /// </summary>
    private static string removeOurHeaderFooter(string existing)
    {
      if (string.IsNullOrEmpty(existing))
        return existing;
      var start = existing.IndexOf(Marker, StringComparison.Ordinal);
      if (start != -1)
      {
        // The closing marker is looked for first followed by a carriage return, then followed by a
        // line feed.
        var end = existing.IndexOf(Marker + "\r", start + 3, StringComparison.Ordinal);
        if (end == -1)
          end = existing.IndexOf(Marker + "\n", start + 3, StringComparison.Ordinal);
        // The length end - start + 4 covers the closing "&1#" and its line break. For example,
        // with the marker at 0 and the terminator at 10, the cut is the 14 characters from 0
        // through 13.
        var oldValue = end == -1 ? Marker : existing.Substring(start, end - start + 4);
        // Replace removes every occurrence of oldValue. When no closing marker is found, only the
        // marker strings are removed and the label text stays.
        return existing.Replace(oldValue, string.Empty);
      }
      return existing;
    }

    private void addHeader(string text, LabelStyle style, CancellationToken cancel)
    {
      var font = this._workbook.DefaultStyle.Font;
      foreach (var worksheet in this._workbook.Worksheets)
      {
        cancel.ThrowIfCancellationRequested();
        // For an alignment other than the three cases, the center section is used and no other
        // section is cleared.
        var index = 1;
        switch (style.ContentAlignment)
        {
          case Alignment.Left:
            index = 0;
            // Our label is removed from the two sections not chosen, so the label ends up in only
            // one section of the header.
            worksheet.PageSetup.SetHeader(1, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(1)));
            worksheet.PageSetup.SetHeader(2, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(2)));
            break;
          case Alignment.Center:
            index = 1;
            worksheet.PageSetup.SetHeader(0, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(0)));
            worksheet.PageSetup.SetHeader(2, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(2)));
            break;
          case Alignment.Right:
            index = 2;
            worksheet.PageSetup.SetHeader(0, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(0)));
            worksheet.PageSetup.SetHeader(1, removeOurHeaderFooter(worksheet.PageSetup.GetHeader(1)));
            break;
        }
        var header = addOrUpdateHeaderFooter(worksheet.PageSetup.GetHeader(index), text, style, font);
        worksheet.PageSetup.SetHeader(index, header);
      }
    }

    private void addFooter(string text, LabelStyle style, CancellationToken cancel)
    {
      // The workbook's default font is used to restore the look of existing footer text after the
      // label.
      var font = this._workbook.DefaultStyle.Font;
      foreach (var worksheet in this._workbook.Worksheets)
      {
        cancel.ThrowIfCancellationRequested();
        var index = 1;
        switch (style.ContentAlignment)
        {
          case Alignment.Left:
            index = 0;
            worksheet.PageSetup.SetFooter(1, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(1)));
            worksheet.PageSetup.SetFooter(2, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(2)));
            break;
          case Alignment.Center:
            index = 1;
            worksheet.PageSetup.SetFooter(0, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(0)));
            worksheet.PageSetup.SetFooter(2, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(2)));
            break;
          case Alignment.Right:
            index = 2;
            worksheet.PageSetup.SetFooter(0, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(0)));
            worksheet.PageSetup.SetFooter(1, removeOurHeaderFooter(worksheet.PageSetup.GetFooter(1)));
            break;
        }
        var footer = addOrUpdateHeaderFooter(worksheet.PageSetup.GetFooter(index), text, style, font);
        worksheet.PageSetup.SetFooter(index, footer);
      }
    }

    private static string formatStyle(string classification, LabelStyle style)
    {
      // A color that does not parse falls back to black.
      var color = (Utils.ParseColor(style.Color) ?? Color.Black).ArgbToString();
      var fontSize = style.FontSize;
      var fontName = style.FontFamily;
      if (style.FontWeight == FontWeight.Bold)
        fontName += ",Bold";
      var fontCode = "&\"" + fontName + "\"";
      var sizeCode = string.Format("&{0}", fontSize);
      var colorCode = "&K" + color;
      // For example, Arial at size 10 in bold produces Marker, &"Arial,Bold", &10, &K and the
      // color, the text, Marker, then "\r".
      return Marker + fontCode + sizeCode + colorCode + classification + Marker + "\r";
    }

    private static string addOrUpdateHeaderFooter(string existing, string text, LabelStyle style, Aspose.Cells.Font defaultFont)
    {
      // When there is no existing text, "&" plus this default size is appended after the label, so
      // text that follows returns to the default size.
      var size = defaultFont.Size;
      var existingStyle = existing;
      if (!string.IsNullOrEmpty(existing))
        existingStyle = createExistingStyle(existing, defaultFont);

      var formattedStyle = formatStyle(text, style);
      var plainLabel = Marker + text + Marker + "\r";
      if (InternalExtensions.IsNullOrEmpty(existing))
        return string.Format("{0}&{1}", formattedStyle, size);
      var start = existing.IndexOf(Marker, StringComparison.Ordinal);
      if (start != -1)
      {
        // If a marker pair is found, the span from the opening marker through one character past
        // the closing marker is replaced with the new formatted label.
        var end = existing.IndexOf(Marker, start + 3, StringComparison.Ordinal);
        if (end != -1)
        {
          var oldValue = existing.Substring(start, end - start + 4);
          return existing.Replace(oldValue, formattedStyle);
        }
      }
      // Otherwise the label is prepended only if the result stays within 250 characters. For
      // example, a 40-character formatted label plus 220 existing characters gives 260 and is
      // refused, but a 20-character plain label fits at 240. If neither fits, only the restyled
      // existing text is returned.
      if (formattedStyle.Length + existing.Length <= 250)
        return formattedStyle + existingStyle;
      if (plainLabel.Length + existing.Length <= 250)
        return plainLabel + existingStyle;
      return existingStyle;
    }

    /// <summary>
    /// Adds font, size and color codes to the front of existing text for each one the text lacks,
    /// so that text keeps the default look after the label's formatting. The size check is a plain
    /// substring search for the number, so those digits anywhere in the text count as present.
    /// </summary>
    private static string createExistingStyle(string existing, Aspose.Cells.Font defaultFont)
    {
      var prefix = string.Empty;
      var defaultFontColor = Utils.ParseColor(defaultFont.Color.ArgbToString(), Color.Black).ArgbToString();
      var fontSize = defaultFont.Size;
      var fontName = defaultFont.Name;
      var fontNameAndWeight = (defaultFont.IsBold ? fontName + ",Bold" : fontName + ",Regular");
      if (!new Regex("&\"(.*?)\"").Match(existing).Success)
        prefix = prefix + "&\"" + fontNameAndWeight + "\"";
      if (existing.IndexOf(fontSize.ToString(), StringComparison.Ordinal) < 0)
        prefix += string.Format("&{0}", defaultFont.Size);
      if (existing.IndexOf(defaultFontColor, StringComparison.Ordinal) < 0)
        prefix = prefix + "&K" + defaultFontColor;
      return prefix + existing;
    }

    private void addWatermark(string text, LabelStyle style, CancellationToken cancel)
    {
      foreach (var worksheet in this._workbook.Worksheets)
      {
        cancel.ThrowIfCancellationRequested();
        var paperSize = worksheet.PageSetup.PaperSize;
        // The entry under key 1 is the default when the sheet's paper size has no entry in
        // WatermarkBuilder.PaperSizes.
        var pageHeight = WatermarkBuilder.PaperSizes[1].Height.MillimetersToPoints();
        var pageWidth = WatermarkBuilder.PaperSizes[1].Width.MillimetersToPoints();
        if (WatermarkBuilder.PaperSizes.ContainsKey((int)paperSize))
        {
          pageHeight = WatermarkBuilder.PaperSizes[(int)paperSize].Height.MillimetersToPoints();
          pageWidth = WatermarkBuilder.PaperSizes[(int)paperSize].Width.MillimetersToPoints();
        }
        // The image width is the page diagonal minus half the page height. For example, a 600×800
        // point page gives a diagonal of 1000, minus 400, so 600.
        var imageWidth = Math.Sqrt(Math.Pow(pageWidth, 2.0) + Math.Pow(pageHeight, 2.0)) - pageHeight / 2.0;
        var source = WatermarkBuilder.ConvertTextToImage(text, imageWidth, style.FontFamily, style.FontSize);
        var memoryStream = new MemoryStream();
        source.Save(memoryStream, ImageFormat.Bmp);
        // The bitmap bytes become the picture of the center header. The "&G" appended below places
        // that picture, after two line breaks in portrait or eight in landscape.
        worksheet.PageSetup.SetHeaderPicture(1, memoryStream.ToArray());
        if (worksheet.PageSetup.Orientation == PageOrientationType.Portrait)
          worksheet.PageSetup.SetHeader(1, worksheet.PageSetup.GetHeader(1) + "\n\n&G");
        else
          worksheet.PageSetup.SetHeader(1, worksheet.PageSetup.GetHeader(1) + "\n\n\n\n\n\n\n\n&G");
      }
    }

    /// <summary>
    /// Debug helper: appends a row to a sheet named "Test", creating the sheet if it is missing.
    /// The row after MaxDataRow gets the current UTC time in column 0 and the text in column 1.
    /// </summary>
    void IDebugEditText.AppendText(string text)
    {
      var worksheet = this._workbook.Worksheets["Test"];
      if (worksheet == null)
        worksheet = this._workbook.Worksheets.Add("Test");
      var index1 = worksheet.Cells.MaxDataRow;
      var index2 = 0;
      // Only the number format from style is applied to the cell; its other settings are left
      // alone.
      var styleFlag = new StyleFlag()
      {
        NumberFormat = true
      };
      var style = this._workbook.CreateStyle();
      // Built-in number format 14 shows the cell value as a date.
      style.Number = 14;
      worksheet.Cells[index1 + 1, index2].Value = DateTime.UtcNow;
      worksheet.Cells[index1 + 1, index2].SetStyle(style, styleFlag);
      worksheet.Cells[index1 + 1, index2 + 1].Value = text;
    }
  }
}
