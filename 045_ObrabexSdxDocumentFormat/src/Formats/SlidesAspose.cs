/*
 * Loads presentations through Aspose.Slides and serves them as an IDocumentFormat.
 * SlidesAsposeExtensions decides by file extension and requested capabilities whether this reader
 * applies, and SlidesAspose wraps one loaded Presentation. The license is applied once per process
 * before the first load, and the content type is chosen from the extension. Metadata,
 * classification, text extraction and PDF output all work on the same Presentation until Dispose
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aspose.Slides;
using Aspose.Slides.Export;
using Obrabex.Sdx.DocumentFormat.Classification;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class SlidesAsposeExtensions
    {
        private static readonly HashSet<string> s_knownExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ppt", "pptx", "pptm", "pps", "ppsx", "ppsm", "pot", "potx", "potm", "odp", "otp",
        };

        public const Capabilities SupportedCapabilities = Capabilities.Classification;

        public static bool IsSupported(string filename, Capabilities capabilities)
        {
            var ext = Utils.GetLowercaseExtension(filename).Trim('.');
            // The extension is matched without its dot and case-insensitively. The capability mask
            // must hold no bit besides Classification: None or Classification pass, anything else
            // fails.
            return s_knownExtensions.Contains(ext) && (capabilities & ~SupportedCapabilities) == 0;
        }
    }

    /// <summary>
    /// Presentation reader: slide text, custom properties, classification and PDF output.
    /// </summary>
    public class SlidesAspose : IDocumentFormat
    {
        /// <summary>
        /// Runs once even under concurrent first use; First throws if no embedded resource name
        /// ends with the license file name.
        /// </summary>
        static readonly Lazy<bool> s_init = new Lazy<bool>(() =>
        {
            var asm = Assembly.GetExecutingAssembly();
            using (var s = asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(x => x.EndsWith("Aspose.Total.lic"))))
                new License().SetLicense(s);
            return true;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        public static void LoadLicense() { var _ = s_init.Value; }

        Presentation _presentation;
        PowerPointClassification _classifier;

        public SlidesAspose(string filename, Stream stream, string password = null, ConvertLoadOptions options = ConvertLoadOptions.None)
        {
            LoadLicense();
            try
            {
                // The stream passes through Utils.ToMemoryStream before loading. A wrong password
                // surfaces as this library's InvalidPasswordException, with Aspose's exception as
                // the inner exception.
                _presentation = new Presentation(Utils.ToMemoryStream(stream), new LoadOptions { Password = password });
            }
            catch (Aspose.Slides.InvalidPasswordException exc)
            {
                throw new InvalidPasswordException("Invalid password", exc);
            }
            var ext = Utils.GetLowercaseExtension(filename).Trim('.');
            // odp and otp map to OpenDocument, extensions ending in x or m (pptx, ppsm, potx and
            // so on) map to Office Open XML, and the rest, such as ppt, pps and pot, map to the
            // binary PowerPoint type.
            ContentType = ext == "odp" || ext == "otp" ? "application/vnd.oasis.opendocument.presentation"
                : ext.EndsWith("x") || ext.EndsWith("m") ? "application/vnd.openxmlformats-officedocument.presentationml.presentation"
                : "application/vnd.ms-powerpoint";
        }

        public string ContentType { get; }

        public IEnumerable<KeyValuePair<string, string>> GetMetadata()
        {
            var props = _presentation.DocumentProperties;
            // Only custom properties are yielded, lazily, with each value turned into a string by
            // Utils.Convert.
            for (var i = 0; i < props.CountOfCustomProperties; i++)
            {
                var name = props.GetCustomPropertyName(i);
                yield return new KeyValuePair<string, string>(name, Utils.Convert(props[name]));
            }
        }

        /// <summary>
        /// Writes the text of every text shape, slide by slide.
        /// </summary>
        public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancellation)
        {
            if (textWriter == null)
                return;
            foreach (var slide in _presentation.Slides)
            {
                cancellation.ThrowIfCancellationRequested();
                // Only auto shapes with a text frame contribute, one line each; cancellation is
                // checked once per slide.
                foreach (var shape in slide.Shapes.OfType<IAutoShape>())
                {
                    if (shape.TextFrame != null)
                        textWriter.WriteLine(shape.TextFrame.Text);
                }
            }
        }

        /// <summary>
        /// Built on the first call and cached for later calls.
        /// </summary>
        public IClassifier GetClassifier() => _classifier ?? (_classifier = new PowerPointClassification(_presentation));

        public void RemoveMetadata()
        {
            var props = _presentation.DocumentProperties;
            // The names are copied to an array first, because removing properties while indexing
            // them would shift the remaining indexes.
            var names = Enumerable.Range(0, props.CountOfCustomProperties).Select(props.GetCustomPropertyName).ToArray();
            foreach (var name in names)
                props.RemoveCustomProperty(name);
        }

        public void SaveAsPdf(Stream str, PageSize pageSize) => _presentation.Save(str, SaveFormat.Pdf);

        public void Dispose()
        {
            _presentation?.Dispose();
            // Clearing the field makes a second Dispose call do nothing.
            _presentation = null;
        }
    }
}
