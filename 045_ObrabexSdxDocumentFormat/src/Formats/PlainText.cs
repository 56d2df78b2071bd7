using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    /// <summary>
    /// A text file: extraction copies the text, there is no metadata and no classifier.
    /// </summary>
    public class PlainText : IDocumentFormat
    {
        readonly string _filename;
        readonly string _text;
        readonly ConvertLoadOptions _options;

        public PlainText(string filename, Stream stream, ConvertLoadOptions options = ConvertLoadOptions.None)
        {
            _filename = filename;
            _options = options;
            // The byte order mark picks the encoding; without one the text is read as UTF-8.
            using (var reader = new StreamReader(Utils.ToMemoryStream(stream), Encoding.UTF8, true, 4096, true))
                _text = reader.ReadToEnd();
        }

        public string ContentType => "text/plain";

        public IEnumerable<KeyValuePair<string, string>> GetMetadata() => Enumerable.Empty<KeyValuePair<string, string>>();

        public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancellation)
        {
            cancellation.ThrowIfCancellationRequested();
            textWriter?.Write(_text);
        }

        public IClassifier GetClassifier() => null;

        public void RemoveMetadata()
        {
        }

        /// <summary>
        /// The text is laid out by the word processor format, which loads it as plain text.
        /// </summary>
        public void SaveAsPdf(Stream str, PageSize pageSize)
        {
            using (var doc = new WordAspose(_filename, new MemoryStream(Encoding.UTF8.GetBytes(_text)), null, _options))
                doc.SaveAsPdf(str, pageSize);
        }

        public void Dispose()
        {
        }
    }
}
