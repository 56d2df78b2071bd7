using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Mail.Parts
{
    /// <summary>
    /// A MIME entity: its header and its content. Content is kept either as read (encoded with
    /// TransferEncoding) or as raw data that Write encodes.
    /// </summary>
    public class MimePart : IDisposable
    {
        private byte[] _content;
        private bool _isRaw;

        protected MimePart()
            : this(null)
        {
        }

        internal MimePart(MimeHeaders header)
        {
            Header = header ?? new MimeHeaders();
        }

        public MimeHeaders Header { get; }

        /// <summary>
        /// Boundary of the multipart this part was read from; its content ends at that boundary.
        /// </summary>
        public string ParentBoundary { get; set; }

        public ContentTypeHeader ContentType
        {
            get { return Header.ContentType; }
            set { Header.ContentType = value; }
        }

        public ContentDisposition ContentDisposition
        {
            get { return Header.ContentDisposition; }
            set { Header.ContentDisposition = (ContentDispositionHeader)value; }
        }

        public ContentTransferEncoding TransferEncoding
        {
            get { return Header.TransferEncoding; }
            set { Header.TransferEncoding = value; }
        }

        public string ContentId
        {
            get { return Header.ContentId; }
            set { Header.ContentId = value; }
        }

        public string ContentLocation
        {
            get { return (Header["Content-Location"] as UnstructuredHeader)?.Value; }
            set
            {
                if (value == null)
                    Header.Remove("Content-Location");
                else Header.Replace(new UnstructuredHeader("Content-Location", value));
            }
        }

        /// <summary>
        /// The kind of view by content type; a part with no Content-Type is plain text.
        /// </summary>
        public MimeViewType ViewType
        {
            get
            {
                switch (ContentType == null ? "text/plain" : ContentType.CompleteType)
                {
                    case "text/plain": return MimeViewType.PlainText;
                    case "text/html": return MimeViewType.Html;
                    case "text/calendar": return MimeViewType.Calendar;
                    case "application/ms-tnef":
                    case "application/vnd.ms-tnef": return MimeViewType.Tnef;
                    default: return MimeViewType.Other;
                }
            }
        }

        /// <summary>
        /// The decoded content as text in the part's charset (UTF-8 when none or unknown).
        /// </summary>
        public string Content
        {
            get
            {
                Encoding encoding = Encoding.UTF8;
                try
                {
                    if (!string.IsNullOrEmpty(ContentType?.Charset))
                        encoding = Encoding.GetEncoding(ContentType.Charset.Trim());
                }
                catch (ArgumentException)
                {
                }
                return encoding.GetString(decode());
            }
        }

        /// <summary>
        /// Keeps a copy of the stream from its start. isRawDataStream: the data is not encoded yet.
        /// </summary>
        public virtual void SetContent(Stream contentStream, bool isRawDataStream)
        {
            if (contentStream.CanSeek)
                contentStream.Position = 0;
            var ms = new MemoryStream();
            StreamHelper.Copy(contentStream, ms);
            _content = ms.ToArray();
            _isRaw = isRawDataStream;
        }

        /// <summary>
        /// A new stream of the decoded content.
        /// </summary>
        public Stream CreateContentStreamReader()
        {
            return new MemoryStream(decode(), false);
        }

        public virtual void Write(Stream writer, Predicate<MimeHeader> headerFilter)
        {
            Header.Write(writer, headerFilter);
            if (_content == null || _content.Length == 0)
                return;
            byte[] data = _content;
            if (_isRaw && TransferEncoding == ContentTransferEncoding.Base64)
                data = Encoding.ASCII.GetBytes(Convert.ToBase64String(_content, Base64FormattingOptions.InsertLineBreaks) + "\r\n");
            writer.Write(data, 0, data.Length);
            // inside a multipart the line end before the next boundary is written again
            if (ParentBoundary != null || data[data.Length - 1] != '\n')
                StreamHelper.WriteAsciiLine(writer);
        }

        public virtual IEnumerable<MimePart> GetPartsRecursive()
        {
            yield return this;
        }

        internal virtual void Read(MimeReader reader)
        {
            SetContent(reader.GetPartStream(ParentBoundary), false);
        }

        /// <summary>
        /// A UTF-8 text view (base64 encoded) for the builder.
        /// </summary>
        public static MimePart CreateView(MimeViewType type, string content)
        {
            var part = new MimePart(new MimeHeaders());
            part.ContentType = new ContentTypeHeader((type == MimeViewType.Html ? "text/html" : type == MimeViewType.Calendar ? "text/calendar" : "text/plain") + "; charset=utf-8");
            part.SetContent(new MemoryStream(Encoding.UTF8.GetBytes(content ?? string.Empty)), true);
            part.TransferEncoding = ContentTransferEncoding.Base64;
            return part;
        }

        public static MimeAttachmentPart CreateAttachment(ContentTypeHeader contentType, ContentDispositionHeader disposition, Stream content)
        {
            return MimeAttachmentPart.Create(contentType, disposition, content);
        }

        private byte[] decode()
        {
            if (_content == null)
                return new byte[0];
            if (!_isRaw && TransferEncoding == ContentTransferEncoding.Base64)
                return MimeParseTools.DecodeBase64(_content);
            if (!_isRaw && TransferEncoding == ContentTransferEncoding.QuotedPrintable)
                return MimeParseTools.DecodeQuotedPrintable(_content);
            return _content;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
