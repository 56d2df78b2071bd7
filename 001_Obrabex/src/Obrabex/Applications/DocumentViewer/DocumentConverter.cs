/*
 * Turns documents into XPS streams using Aspose engines chosen by file extension. Initialize reads
 * extension-to-engine pairs from the "viewerSettings" configuration section, and initMappings
 * resolves each engine name through getEngine into a ConvertFunc, keeping the first mapping per
 * extension and skipping unknown engine names. Convert looks up the extension, buffers
 * non-seekable input in memory, runs the engine on a thread-pool task and wraps any failure in
 * DocumentConversionException. Image input is first laid out on a one-page PDF, which then goes
 * through the PDF path. Extensions match with or without a leading dot and regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Aspose.Cells.Rendering;
using Aspose.Slides.Export;

using Aspose.Words.Saving;
using Aspose.Pdf;


namespace Obrabex.Applications.DocumentViewer
{
  public class DocumentConverter
  {
    private delegate Stream ConvertFunc(Stream source, string extension);

    /// <summary>
    /// With ExtensionComparer, ".DOCX" and "docx" are the same key.
    /// </summary>
    private Dictionary<string, ConvertFunc> _extMap = new Dictionary<string, ConvertFunc>(new ExtensionComparer());

    public static DocumentConverter Current;

    public static void Initialize()
    {
      var section = ConfigurationManager.GetSection("viewerSettings") as ViewerConfgurationSection;

      Current = new DocumentConverter(section.Mappings.Cast<DocumentMappingElement>().ToDictionary(mapping => mapping.Extension, mapping => mapping.Engine));
    }

    protected DocumentConverter(IDictionary<string, string> mappings)
    {
      initMappings(mappings);
    }

    public async Task<Stream> Convert(Stream source, string extension)
    {
      MemoryStream ms = null;

      try
      {
        ConvertFunc engine = null;

        if (!_extMap.TryGetValue(extension, out engine))
          throw new DocumentConversionException("Unable to convert document type=" + extension);

        // Engines and passThru seek the input, so a non-seekable source is copied to a rewound
        // memory buffer first.
        if (!source.CanSeek)
        {
          ms = new MemoryStream();
          source.CopyTo(ms);
          ms.Seek(0, SeekOrigin.Begin);
        }

        // Trim removes dots at both ends, so ".epub" reaches the engine as "epub", the form
        // getPdfLoadOptions matches.
        var result = await Task.Run(() => engine(ms ?? source, extension.Trim('.')));
        // Only passThru can return its input; when that input is the buffer, the caller now owns
        // it and the finally block must not dispose it.
        if (result == ms)
          ms = null;

        return result;
      }
      catch (Exception e)
      {
        App.Trace(EventIds.DocumentConvertFailed2, extension, e.ToString());

        throw new DocumentConversionException("Unable to convert the secure document", e);
      }
      finally
      {
        // The buffer is disposed unless pass-through returned it to the caller.
        if (ms != null)
          ms.Dispose();
      }
    }

    public bool IsSupported(string extension)
    {
      // Besides mapped extensions, ".pdx" counts as supported; this check needs the exact dotted
      // form, unlike the comparer-based lookup.
      return _extMap.ContainsKey(extension) || extension.Equals(".pdx", StringComparison.CurrentCultureIgnoreCase);
    }

    private void initMappings(IDictionary<string, string> mappings)
    {
      foreach (var pair in mappings)
      {
        App.Trace(EventIds.AddMapping2, pair.Key, pair.Value);
        // The first mapping for an extension wins; an unknown engine name is logged and skipped so
        // the other mappings still load.
        if (!_extMap.ContainsKey(pair.Key))
        {
          try
          {
            _extMap.Add(pair.Key, getEngine(pair.Value));
          }
          catch (NotSupportedException)
          {
            App.Trace(EventIds.EngineNotSupported2, pair.Key, pair.Value);
          }
        }
      }
    }

    private ConvertFunc getEngine(string engine)
    {
      // Engine names match case-insensitively, so "Word" selects convertWord.
      switch (engine.ToLowerInvariant())
      {
        case "xps":
          return passThru;

        case "word":
          return convertWord;
        case "pdf":
          return convertPdf;

        case "xls":
          return convertXls;
        case "ppt":
          return convertPpt;
        case "img":
          return convertImg;
        default:
          throw new NotSupportedException("Engine type not supported: " + engine);
      }
    }

    private Stream passThru(Stream source, string extension)
    {
      // Returns the input itself, rewound, since it is expected to be XPS already.
      source.Seek(0, SeekOrigin.Begin);

      return source;
    }

    private Stream convertWord(Stream source, string extension)
    {
      var ms = new MemoryStream();

      var doc = new Aspose.Words.Document(source);
      doc.Save(ms, new Aspose.Words.Saving.XpsSaveOptions());

      return ms;
    }

    private Stream convertXls(Stream source, string extension)
    {
      var workbook = new Aspose.Cells.Workbook(source);

      var options = new ImageOrPrintOptions();
      options.SaveFormat = Aspose.Cells.SaveFormat.Xps;
      // Each worksheet is rendered as a single XPS page.
      options.OnePagePerSheet = true;
      WorkbookRender wr = new WorkbookRender(workbook, options);

      var ms = new MemoryStream();
      wr.ToImage(ms);

      return ms;
    }

    private Stream convertPdf(Stream source, string extension)
    {
      var ms = new MemoryStream();

      var options = getPdfLoadOptions(extension);

      // Only "epub" and "xps" need explicit load options; any other extension, including image
      // ones from convertImg, is read as PDF.
      var doc = options == null ? new Document(source) : new Document(source, options);
      doc.Save(ms, new Aspose.Pdf.XpsSaveOptions());

      return ms;
    }

    private Stream convertPpt(Stream source, string extension)
    {
      var ms = new MemoryStream();

      var doc = new Aspose.Slides.Presentation(source);
      doc.Save(ms, Aspose.Slides.Export.SaveFormat.Xps);

      return ms;

    }

    private Stream convertImg(Stream source, string extension)
    {
      var doc = new Document();
      try
      {
        var page = doc.Pages.Add();
        // An 800x600 bitmap gives an 800x600 crop box with zero margins, so the page fits the
        // image.
        var bitmap = new System.Drawing.Bitmap(source);

        page.PageInfo.Margin.Bottom = 0;
        page.PageInfo.Margin.Top = 0;
        page.PageInfo.Margin.Left = 0;
        page.PageInfo.Margin.Right = 0;
        page.CropBox = new Aspose.Pdf.Rectangle(0, 0, bitmap.Width, bitmap.Height, true);

        var image = new Image();
        page.Paragraphs.Add(image);

        // The bitmap has already read this stream, so it is rewound for the image.
        source.Seek(0, SeekOrigin.Begin);
        image.ImageStream = source;

        using (var ms = new MemoryStream())
        {
          doc.Save(ms);
          // The image's own extension, e.g. "png", gets no load options in convertPdf, so this PDF
          // buffer is read as PDF; the XPS comes back in a new stream, so ms can be disposed here.
          return convertPdf(ms, extension);
        }
      }
      catch (Exception e)
      {
        // Logged here and rethrown; Convert wraps it.
        App.Trace(EventIds.FailedToLoadImage1, e.ToString());
        throw;
      }
    }

    private Aspose.Pdf.LoadOptions getPdfLoadOptions(string extension)
    {
      switch (extension)
      {
        case "epub":
          return new Aspose.Pdf.EpubLoadOptions();
        case "xps":
          return new Aspose.Pdf.XpsLoadOptions();
        default:
          return null;
      }
    }
  }

  class ExtensionComparer : IEqualityComparer<string>
  {
    private static string trim(string extension)
    {
      // Only leading dots go, so ".Pdf" and "pdf" both become "pdf".
      return extension.TrimStart('.').ToLowerInvariant();
    }

    #region IEqualityComparer<string> Members

    public bool Equals(string x, string y)
    {
      return trim(x) == trim(y);
    }

    public int GetHashCode(string obj)
    {
      // Hashes the normalized form so keys that compare equal also hash equal.
      return trim(obj).GetHashCode();
    }

    #endregion
  }
}
