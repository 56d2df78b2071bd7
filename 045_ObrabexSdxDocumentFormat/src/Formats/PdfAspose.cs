/*
 * Loads PDF, XPS and EPUB input into an Aspose.Pdf document and serves metadata, text extraction,
 * classification, flattening and PDF output from it. The constructor keeps both the loaded
 * document and an in-memory copy of the original bytes. Extract binds one or the other to a
 * PdfContentEditor, depending on IgnoreClassification, then walks the pages for text and optional
 * images. It goes on to form fields and embedded files, recursing through DocumentFormatFactory
 * for the files. PdfAsposeExtensions decides which names and capabilities are accepted, and the
 * Aspose licence is applied before the first load.
 */
using Obrabex.Common.Crypto;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Operators;
using Obrabex.Sdx.DocumentFormat.Classification;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class PdfAsposeExtensions
    {
        public const string Xps = "xps";
        public const string EPub = "epub";
        public const string Pdf = "pdf";
        public const Capabilities SupportedCapabilities = Capabilities.Classification;

        /// <summary>
        /// Accepts xps, pdf or epub only with capability sets inside Classification: None or
        /// Classification passes, and any other flag fails.
        /// </summary>
        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            var extension = Utils.GetLowercaseExtension(filename).ToLower().Trim('.');
            return (extension == Xps || extension == Pdf || extension == EPub) && (capabilities & ~SupportedCapabilities) == 0;
        }
    }

    public class PdfAspose : IDocumentFormat
    {
        private readonly string _contentType;
        private Aspose.Pdf.Document _document;
        /// <summary>
        /// In-memory copy of the input, kept so Extract can bind the untouched bytes when
        /// classification stamps are to be removed; it is disposed together with the document.
        /// </summary>
        private Stream _origStream;
        private readonly ConvertLoadOptions _options;
        /// <summary>
        /// Used again when rebinding the original bytes, and passed on to embedded documents.
        /// </summary>
        private readonly string _password;
        private PdfClassification _classifier;

        // This lazy object also ensures static fields and constructors are initialized before
        // referencing.
        private static readonly Lazy<bool> s_init = new Lazy<bool>(
            () =>
            {
                // Load Aspose License.
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var resourceNames = assembly.GetManifestResourceNames();
                // First throws when no embedded resource name ends in Aspose.Total.lic; Lazy
                // caches that exception, so later LoadLicense calls rethrow it.
                var resourceName = resourceNames.First(x => x.EndsWith("Aspose.Total.lic"));
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    new Aspose.Pdf.License().SetLicense(stream);
                }
                return true;
            }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Concurrent callers wait for the single licence load rather than repeating it.
        /// </summary>
        public static void LoadLicense()
        {
            // To init statics.
            _ = s_init.Value;
        }

        public void Dispose()
        {
            _document?.Dispose();
            _origStream?.Dispose();
            _document = null;
            _origStream = null;
        }

        public string ContentType => _contentType;

        /// <summary>
        /// Document info entries come first, then the page count and the PDF version, all turned
        /// into strings by Utils.Convert.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetMetadata()
        {
            foreach (var meta in _document.Info)
                yield return new KeyValuePair<string, string>(meta.Key, Utils.Convert(meta.Value));
            yield return new KeyValuePair<string, string>("Pages", Utils.Convert(_document.Pages.Count));
            yield return new KeyValuePair<string, string>("Version", Utils.Convert(_document.Version));
        }

        /// <summary>
        /// For pdf or unrecognised names the password constructor is used and the content type is
        /// application/pdf. xps and epub use their own load options, which do not take the
        /// password.
        /// </summary>
        public PdfAspose(string filename, Stream stream, string password, ConvertLoadOptions options = ConvertLoadOptions.None)
        {
            LoadLicense();
            _options = options;
            _password = password;
            try
            {
                var format = getLoadFormat(filename);
                
                _origStream = Utils.ToMemoryStream(stream, true);
                if (_origStream.Length == 0)
                {
                    // Handle Zero length data gracefully
                    _document = new Aspose.Pdf.Document();
                }
                else
                {
                    _document = format?.Options == null
                        ? new Aspose.Pdf.Document(_origStream, password)
                        : new Aspose.Pdf.Document(_origStream, format.Options);
                }
                _contentType = format?.ContentType ?? "application/pdf";
            }
            catch (Aspose.Pdf.InvalidPasswordException e)
            {
                // Aspose's password error is rewrapped as InvalidPasswordException, with the
                // original kept as the inner exception.
                throw new InvalidPasswordException("Invalid password", e);
            }
        }

        /// <summary>
        /// A null writer still runs the whole walk, so stamps are deleted and image processors are
        /// called, but no text is written.
        /// </summary>
        public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancel)
        {
            options = options ?? new TextExtractionOptions();
            var facade = new PdfContentEditor();
            // When classification is ignored, a PDF's original bytes (for XPS and EPUB, a PDF copy
            // of the loaded document) are bound instead of the loaded document, and the stamps
            // below are deleted page by page.
            if (options.IgnoreClassification)
            {
                if (_contentType != "application/pdf")
                {
                    var copy = new MemoryStream();
                    _document.Save(copy);
                    copy.Position = 0;
                    facade.BindPdf(copy);
                }
                else if (_password != null)
                    facade.BindPdf(_origStream, _password);
                else
                    facade.BindPdf(_origStream);
            }
            else
            {
                facade.BindPdf(_document);
            }

            foreach (var page in facade.Document.Pages)
            {
                cancel.ThrowIfCancellationRequested();

                if (options.IgnoreClassification)
                {
                    // classification rendering may involve up to three stamps, remove them all
                    facade.DeleteStampById(page.Number, 11235813);
                    facade.DeleteStampById(page.Number, 11235813);
                    facade.DeleteStampById(page.Number, 11235813);
                }
                
                // Expand forms to add to text
                if (page.Resources?.Forms != null)
                {
                    foreach (var form in page.Resources.Forms)
                        form.GetResources();
                }

                // Extract Text
                var textAbsorber = new Aspose.Pdf.Text.TextAbsorber();
                textAbsorber.ExtractionOptions.FormattingMode = Aspose.Pdf.Text.TextExtractionOptions.TextFormattingMode.Flatten;
                page.Accept(textAbsorber);
                if (textWriter != null)
                {
                    textWriter.WriteLine(textAbsorber.Text);
                }

                // Extract Images
                if (_options.HasFlag(ConvertLoadOptions.AllowImages))
                {
                    // Images are read only when the constructor received AllowImages; the per-call
                    // options supply just the size limits.
                    var imageAbsorber = new Aspose.Pdf.ImagePlacementAbsorber();
                    page.Accept(imageAbsorber);
                    foreach (var image in imageAbsorber.ImagePlacements)
                    {
                        var pixels = (int)image.Image.Width * image.Image.Height;
                        // Images under MinImagePixels are skipped entirely, with no markers
                        // written.
                        if (pixels >= options.MinImagePixels)
                        {
                            cancel.ThrowIfCancellationRequested();
                            // The bar holds one "K" per 50,000 pixels, capped at 1,000: a 1000 by
                            // 800 image has 800,000 pixels and gets 16.
                            if (textWriter != null)
                                textWriter.WriteLine("{{!{{IMAGE {0}*{1} res:{2}*{3} pixels:{4} bar50k:{5}",
                                    image.Image.Width, image.Image.Height,
                                    image.Resolution.X, image.Resolution.Y,
                                    pixels,
                                    new string('K', Math.Min(1000,pixels / 50000)));
                            // The processor runs only below MaxImagePixels, on the image
                            // re-encoded as BMP. Any failure there is swallowed, so one bad image
                            // does not stop extraction.
                            if (options.ImageProcessor != null && image.Image.Width * image.Image.Height < options.MaxImagePixels)
                            {
                                var str = new MemoryStream();
                                try
                                {
                                    image.Image.Save(str, System.Drawing.Imaging.ImageFormat.Bmp);
                                    str.Position = 0;
                                    options.ImageProcessor(image.Image.Name + ".bmp", str, image.Rotation, textWriter);
                                }
                                catch
                                {
                                    //Ignore
                                }
                            }
                            // The closing marker is written whether or not the processor ran, so
                            // every opening marker gets its match.
                            if (textWriter != null)
                                textWriter.WriteLine("IMAGE}}!}}");
                        }
                    }
                }

            }
            // Form fields are read once after all pages, and fields whose value is null are left
            // out.
            if (facade.Document?.Form?.Fields != null)
            {
                foreach (var field in facade.Document.Form.Fields)
                {
                    if (field != null && field.Value != null) // exclude signature box and such
                    {
                        if (textWriter != null)
                            textWriter.WriteLine("{!{FORM " + field.PartialName + "=" + field.Value + " FORM!}");
                    }
                }
            }

            // Extract Attachments
            if (facade.Document?.EmbeddedFiles.Count > 0 && options != null && options.MaxNested > 0)
            {
                // Embedded files are extracted only when MaxNested is positive. Files without
                // included contents, or without a usable name, are skipped before any marker is
                // written.
                foreach (var file in facade.Document.EmbeddedFiles)
                {
                    cancel.ThrowIfCancellationRequested();
                    if (!file.IncludeContents)
                        continue;
                    var ext = Utils.GetOleFilename(null, file.Name);
                    if (ext == null)
                        continue;
                    if (textWriter != null)
                        textWriter.WriteLine("⏺EmbeddedDocument:" + ext);
                    if (!DocumentFormatFactory.IsSupported(ext, Capabilities.None))
                        continue;
                    // Rewound when possible because the contents stream may already have been
                    // read.
                    if (file.StreamContents.CanSeek)
                        file.StreamContents.Position = 0;

                    // The outer document's password is passed to each embedded document, and a
                    // null from the factory skips the file.
                    using (var doc = DocumentFormatFactory.CreateAndLoad(ext, file.StreamContents, _password, ConvertLoadOptions.None, Capabilities.None, false))
                    {
                        if (doc == null)
                            continue;
                        doc.Extract(textWriter, Utils.CloneOptionsReduceNesting(options), cancel);
                    }
                }
            }
        }

        public static bool IsSupported(string filename, Capabilities capabilities = Capabilities.None)
        {
            return PdfAsposeExtensions.IsSupported(filename, capabilities);
        }

        /// <summary>
        /// Maps the normalised extension to a content type and load options. PDF has no options, so
        /// the constructor uses its password overload; a null result means the name was not
        /// recognised.
        /// </summary>
        private static PdfSubFormat getLoadFormat(string filename)
        {
            switch (Utils.GetLowercaseExtension(filename).ToLower().Trim('.'))
            {
                case PdfAsposeExtensions.Xps:
                    return new PdfSubFormat
                    {
                        ContentType = "application/xps",
                        Options = new Aspose.Pdf.XpsLoadOptions { WarningHandler = new ContinueOnWarning() }
                    };
                case PdfAsposeExtensions.EPub:
                    return new PdfSubFormat
                    {
                        ContentType = "application/epub+zip",
                        Options = new Aspose.Pdf.EpubLoadOptions { WarningHandler = new ContinueOnWarning() }
                    };
                case PdfAsposeExtensions.Pdf:
                    return new PdfSubFormat
                    {
                        ContentType = "application/pdf",
                    };
            }
            return null;
        }

        /// <summary>
        /// Works on the loaded document only, without firing events or regenerating appearances.
        /// Extract with IgnoreClassification reads a PDF's original bytes and so does not see this
        /// change.
        /// </summary>
        public void Flatten()
        {
            _document.Flatten(new Aspose.Pdf.Forms.Form.FlattenSettings
            {
                CallEvents = false,
                HideButtons = false,
                UpdateAppearances = false
            });
        }

        /// <summary>
        /// Created on the first call and cached, so every caller shares one classifier bound to the
        /// loaded document.
        /// </summary>
        public IClassifier GetClassifier()
        {
            return _classifier ?? (_classifier = new PdfClassification(_document));
        }

        /// <summary>
        /// Saves the loaded document, which for XPS and EPUB input is the converted content.
        /// </summary>
        public void SaveAsPdf(Stream str, PageSize pageSize)
        {
            _document.Save(str);
        }

        public void RemoveMetadata()
        {
            // Like Flatten, this changes the loaded document, not the original bytes that Extract
            // may bind.
            _document.RemoveMetadata();
        }

        /// <summary>
        /// Pairs a content type with optional load options for one input format.
        /// </summary>
        class PdfSubFormat
        {
            public string ContentType;
            public Aspose.Pdf.LoadOptions Options;
        }

        /// <summary>
        /// Returns Continue for every warning, so a warning does not stop XPS or EPUB loading.
        /// </summary>
        class ContinueOnWarning : Aspose.Pdf.IWarningCallback
        {
            public Aspose.Pdf.ReturnAction Warning(Aspose.Pdf.WarningInfo warning)
            {
                return Aspose.Pdf.ReturnAction.Continue;
            }
        }
    }
}
