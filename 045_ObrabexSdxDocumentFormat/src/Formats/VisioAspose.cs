/*
 * Reads Visio drawings through Aspose.Diagram as an IDocumentFormat that offers only text
 * extraction and PDF output. VisioAsposeExtensions accepts a file by extension only when no
 * capability is requested. The reader applies the shared license once, loads the whole input into
 * a Diagram, and then walks its pages and shapes for text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aspose.Diagram;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    internal class VisioAsposeExtensions
    {
        private static readonly HashSet<string> s_knownExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "vsd", "vsdx", "vsdm", "vdx", "vss", "vssx", "vst", "vstx",
        };

        /// <summary>
        /// Drawings support no capabilities: there is no Visio classifier.
        /// </summary>
        public static bool IsSupported(string filename, Capabilities capabilities)
            => capabilities == Capabilities.None && s_knownExtensions.Contains(Utils.GetLowercaseExtension(filename).Trim('.'));
    }

    /// <summary>
    /// Visio drawing reader: the text of every shape on every page, and PDF output.
    /// </summary>
    public class VisioAspose : IDocumentFormat
    {
        /// <summary>
        /// Applied once per process; later LoadLicense calls only read the cached value.
        /// </summary>
        static readonly Lazy<bool> s_init = new Lazy<bool>(() =>
        {
            var asm = Assembly.GetExecutingAssembly();
            using (var s = asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(x => x.EndsWith("Aspose.Total.lic"))))
                new License().SetLicense(s);
            return true;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        public static void LoadLicense() { var _ = s_init.Value; }

        readonly Diagram _diagram;

        public VisioAspose(string filename, Stream stream, ConvertLoadOptions options = ConvertLoadOptions.None)
        {
            LoadLicense();
            // The input is buffered through Utils.ToMemoryStream before Aspose reads it.
            _diagram = new Diagram(Utils.ToMemoryStream(stream));
        }

        public string ContentType => "application/vnd.visio";

        public IEnumerable<KeyValuePair<string, string>> GetMetadata() => Enumerable.Empty<KeyValuePair<string, string>>();

        public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancellation)
        {
            if (textWriter == null)
                return;
            foreach (var page in _diagram.Pages)
            {
                cancellation.ThrowIfCancellationRequested();
                // Writes one line per shape. A shape with no text still writes an empty line,
                // because the null from the ?. chain goes to WriteLine.
                foreach (var shape in page.Shapes)
                    textWriter.WriteLine(shape.Text?.Value?.Text);
            }
        }

        /// <summary>
        /// Returns null, which matches IsSupported accepting only Capabilities.None.
        /// </summary>
        public IClassifier GetClassifier() => null;

        public void RemoveMetadata()
        {
        }

        public void SaveAsPdf(Stream str, PageSize pageSize) => _diagram.Save(str, SaveFileFormat.Pdf);

        public void Dispose()
        {
        }
    }
}
