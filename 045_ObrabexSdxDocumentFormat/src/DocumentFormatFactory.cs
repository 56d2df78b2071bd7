/*
 * Picks a document format handler for a file by testing an ordered table of entries. Each entry
 * pairs a support check, given the filename and the allowed capabilities, with a constructor that
 * loads the stream. The table is built lazily on first use and shared by CreateAndLoad and
 * IsSupported. The first entry whose check passes wins, and plain text is tested first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Obrabex.Sdx.ClassificationCore;
using Obrabex.Sdx.DocumentFormat.Formats;

namespace Obrabex.Sdx.DocumentFormat {
    public static class DocumentFormatFactory {
        class Format
        {
            /// <summary>
            /// Gets the filename and the caller's allowed capabilities, and returns true if this
            /// entry claims the file.
            /// </summary>
            public Func<string, Capabilities, bool> Supported;
            /// <summary>
            /// Gets filename, stream, password and options; the plain text, Visio and Mail entries
            /// ignore the password.
            /// </summary>
            public Func<string, Stream, string, ConvertLoadOptions, IDocumentFormat> Convertor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Format[] getFormats() {
            return new[] {
                new Format(){ Supported = PlainTextExtensions.IsSupported, Convertor = (f, s, p, r) => new PlainText(f, s, r) },
                new Format(){ Supported = WordAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new WordAspose(f, s, p, r) },
                new Format(){ Supported = PdfAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new PdfAspose(f, s, p, r) },
                new Format(){ Supported = ExcelAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new ExcelAspose(f, s, p, r) },
                new Format(){ Supported = SlidesAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new SlidesAspose(f, s, p, r) },
                new Format(){ Supported = VisioAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new VisioAspose(f, s, r) },
                new Format(){ Supported = MailAsposeExtensions.IsSupported, Convertor = (f, s, p, r) => new MailAspose(f, s, r) }
            };
        }

        /// <summary>
        /// Lazy's default thread-safety mode builds the table at most once, even when first
        /// accessed concurrently.
        /// </summary>
        static readonly Lazy<Format[]> s_formats = new Lazy<Format[]>(getFormats);

        /// <summary>
        /// 1073741824 bytes is 1024 × 1024 × 1024, or 1 GiB.
        /// </summary>
        public static long MaxFileSize { get; set; } = 1073741824L;

        public static IDocumentFormat CreateAndLoad(
                                        string filename,
                                        Stream data,
                                        string password = null,
                                        ConvertLoadOptions options = ConvertLoadOptions.None,
                                        Capabilities allowedTypes = Capabilities.None,
                                        bool nofail = false)
        {
            foreach (var i in s_formats.Value) {
                if (!i.Supported(filename, allowedTypes))
                    continue;
                // The stream is handed on as is, without being read or rewound here.
                return i.Convertor(filename, data, password, options);
            }
            // If nothing matches and nofail is false, the caller gets null rather than an
            // exception.
            if (nofail) {
                // Falls back to plain text whatever allowedTypes says.
                return new PlainText(filename, data, options);
            }
            return null;
        }

        /// <summary>
        /// Uses the same table and checks as CreateAndLoad, so true means CreateAndLoad would pick
        /// an entry for the same arguments.
        /// </summary>
        public static bool IsSupported(string filename, Capabilities capabilities = Capabilities.None)
            => s_formats.Value.Any(f => f.Supported(filename, capabilities));
    }
}
