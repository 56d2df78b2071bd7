using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// A mail message: the root part, whose header is the message header, and its views and
    /// attachments. Parsing reads the whole stream.
    /// </summary>
    public class MimeMessage : IDisposable
    {
        private Stream _stream;

        public MimeMessage(Stream stream)
            : this(stream, false)
        {
        }

        /// <summary>
        /// Lenient parse: text that is not a header ends the header. disposeStream: the stream is
        /// disposed with the message. All content is loaded while parsing.
        /// </summary>
        public MimeMessage(Stream stream, bool disposeStream, bool loadLazyAttachments = false)
        {
            read(stream, false);
            if (disposeStream)
                _stream = stream;
        }

        /// <summary>
        /// throwParsingError: a message without header or with a line that is not a header throws
        /// MimeParseException. Content is decoded when read, so throwDataError has no effect here.
        /// </summary>
        public MimeMessage(Stream stream, bool throwParsingError, bool throwDataError, MimeParsingOptions options = MimeParsingOptions.None)
        {
            read(stream, throwParsingError);
        }

        public MimeMessage(MimePart mimePart)
        {
            MimePart = mimePart;
        }

        public MimePart MimePart { get; private set; }

        public MimeHeaders Header
        {
            get { return MimePart.Header; }
        }

        public string Subject
        {
            get { return Header.Subject; }
            set { Header.Subject = value; }
        }

        public MimeAddress From
        {
            get { return Header.From; }
            set { Header.From = value; }
        }

        public ReadOnlyCollection<MimeAddress> To
        {
            get { return Header.To; }
        }

        public ReadOnlyCollection<MimeAddress> Cc
        {
            get { return Header.Cc; }
        }

        public DateTime? Date
        {
            get { return Header.Date; }
        }

        /// <summary>
        /// The body parts that are neither containers nor attachments, in document order.
        /// </summary>
        public MimePart[] Views
        {
            get { return MimePart.GetPartsRecursive().Where(p => !(p is MimeMultiPart) && !(p is MimeAttachmentPart)).ToArray(); }
        }

        public MimePart HtmlView
        {
            get { return Views.FirstOrDefault(v => v.ViewType == MimeViewType.Html); }
        }

        public MimePart PlainTextView
        {
            get { return Views.FirstOrDefault(v => v.ViewType == MimeViewType.PlainText); }
        }

        public bool HasHtmlView
        {
            get { return HtmlView != null; }
        }

        /// <summary>
        /// All attachments, inline ones included; parts of attached messages are not listed.
        /// </summary>
        public MimeAttachmentPart[] Attachments
        {
            get { return MimePart.GetPartsRecursive().OfType<MimeAttachmentPart>().ToArray(); }
        }

        public IEnumerable<MimeAttachmentPart> GetInlineAttachments()
        {
            return Attachments.Where(a => a.TryIsInline() == true);
        }

        public IEnumerable<MimeAttachmentPart> GetExternalAttachments()
        {
            return Attachments.Where(a => a.TryIsInline() != true);
        }

        public void Write(Stream stream)
        {
            MimePart.Write(stream, null);
        }

        private void read(Stream stream, bool throwParsingError)
        {
            using (var reader = new MimeReader(stream, true) { ThrowParsingErrors = throwParsingError })
            {
                var header = reader.ReadHeader();
                if (throwParsingError && header.Count == 0)
                    throw new MimeParseException("The message has no header");
                MimePart = MimePartFactory.CreatePart(header);
                MimePart.Read(reader);
            }
        }

        public void Dispose()
        {
            MimePart?.Dispose();
            _stream?.Dispose();
            _stream = null;
        }
    }
}
