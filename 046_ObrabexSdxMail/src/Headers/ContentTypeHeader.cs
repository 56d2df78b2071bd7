/*
 * Exposes the parts of a Content-Type header: the media type, taken from the unnamed leading field
 * and lower-cased, and its named parameters. The top-level type and subtype are both derived from
 * that one value on each read. Name is decoded from encoded words, while the other parameters come
 * back as stored.
 */
namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// A Content-Type header: "type/subtype; charset=...; boundary=...; name=...".
    /// </summary>
    public class ContentTypeHeader : StructuredHeader
    {
        public ContentTypeHeader(string body)
            : base(MimeHeaderNames.ContentType, body)
        {
        }

        /// <summary>"type/subtype" in lower case</summary>
        public string CompleteType
        {
            // Null when the header has no leading value; otherwise trimmed and lower-cased, so "
            // Text/HTML " becomes "text/html".
            get { return GetField(string.Empty)?.Trim().ToLowerInvariant(); }
        }

        /// <summary>
        /// The top-level type; one that is missing or not known reads as Application.
        /// </summary>
        public TopLevelMediaType TopLevelType
        {
            get
            {
                var type = CompleteType ?? string.Empty;
                // Only the part before the first slash is matched: "image/png" gives Image, while
                // "font/woff" or an empty value gives Application.
                switch (type.Split('/')[0])
                {
                    case "audio": return TopLevelMediaType.Audio;
                    case "image": return TopLevelMediaType.Image;
                    case "message": return TopLevelMediaType.Message;
                    case "multipart": return TopLevelMediaType.Multipart;
                    case "text": return TopLevelMediaType.Text;
                    case "video": return TopLevelMediaType.Video;
                    default: return TopLevelMediaType.Application;
                }
            }
        }

        public string SubType
        {
            get
            {
                var type = CompleteType;
                int slash = type == null ? -1 : type.IndexOf('/');
                // "multipart/mixed" yields "mixed"; a value without a slash, or a missing one,
                // yields null.
                return slash < 0 ? null : type.Substring(slash + 1);
            }
        }

        public string Boundary
        {
            // Returned as stored; Boundary and Charset are not decoded, unlike Name.
            get { return GetField("boundary"); }
            set { SetField("boundary", value); }
        }

        public string Name
        {
            get { return MimeParseTools.DecodeEncodedWords(GetField("name")); }
            set { SetField("name", value); }
        }

        public string Charset
        {
            get { return GetField("charset"); }
        }

        /// <summary>RFC 3676 "format" (fixed or flowed)</summary>
        public string Format
        {
            get { return GetField("format"); }
        }

        /// <summary>RFC 3676 "delsp" (yes or no)</summary>
        public string DelSp
        {
            get { return GetField("delsp"); }
        }
    }
}
