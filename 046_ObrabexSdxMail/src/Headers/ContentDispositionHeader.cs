/*
 * Reads and writes the disposition type and file name of a Content-Disposition header through
 * StructuredHeader's field access. The field keyed by an empty string holds the bare value that
 * comes before the parameters.
 */
using System;

namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// The fields of a Content-Disposition header ("inline" or "attachment"; filename=...).
    /// </summary>
    public abstract class ContentDisposition : StructuredHeader
    {
        public const ContentDispositionType DispositionInline = ContentDispositionType.Inline;

        protected ContentDisposition(string body)
            : base(MimeHeaderNames.ContentDisposition, body)
        {
        }

        /// <summary>Anything but "inline" counts as Attachment.</summary>
        public ContentDispositionType Type
        {
            get
            {
                // The comparison is trimmed and case-insensitive, so " INLINE " reads as Inline,
                // while a missing value reads as Attachment.
                return string.Equals(GetField(string.Empty)?.Trim(), "inline", StringComparison.OrdinalIgnoreCase)
                    ? ContentDispositionType.Inline : ContentDispositionType.Attachment;
            }
            // Any type other than Inline is written as "attachment".
            set { SetField(string.Empty, value == ContentDispositionType.Inline ? "inline" : "attachment"); }
        }

        public string FileName
        {
            // Encoded words in the name are decoded on read; the setter stores the value as given.
            get { return MimeParseTools.DecodeEncodedWords(GetField("filename")); }
            set { SetField("filename", value); }
        }
    }

    /// <summary>
    /// A Content-Disposition header
    /// </summary>
    public class ContentDispositionHeader : ContentDisposition
    {
        public ContentDispositionHeader(string body)
            : base(body)
        {
        }

        /// <summary>
        /// Builds the body from the type alone, with no file name.
        /// </summary>
        public ContentDispositionHeader(ContentDispositionType type)
            : base(type == ContentDispositionType.Inline ? "inline" : "attachment")
        {
        }
    }
}
