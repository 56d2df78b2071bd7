/*
 * Create assembles a message tree from three caller-filled lists: views, inline attachments and
 * other attachments. Each level is wrapped in a multipart only when it holds two or more parts.
 * The optional header's fields, other than Content-* and MIME-Version, are then copied to the
 * front of the root's header, followed by MIME-Version: 1.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Builds a message body: views in multipart/alternative, inline attachments with them in
    /// multipart/related, other attachments around all in multipart/mixed.
    /// </summary>
    public class MimeContentBuilder
    {
        private readonly MimeHeaders _header;

        public MimeContentBuilder()
            : this(null)
        {
        }

        /// <summary>
        /// The header's fields other than Content-* and MIME-Version go onto the created root part.
        /// </summary>
        public MimeContentBuilder(MimeHeaders header)
        {
            _header = header;
        }

        public List<MimePart> Views { get; } = new List<MimePart>();

        public List<MimeAttachmentPart> InlineAttachments { get; } = new List<MimeAttachmentPart>();

        public List<MimeAttachmentPart> Attachments { get; } = new List<MimeAttachmentPart>();

        public MimePart Create()
        {
            var root = wrap(MimeMultiPartType.Alternative, Views);
            // The disposition objects of the listed inline attachments are set to Inline, so the
            // caller's parts themselves are changed.
            foreach (var inline in InlineAttachments.Where(a => a.ContentDisposition != null))
                inline.ContentDisposition.Type = ContentDispositionType.Inline;
            if (InlineAttachments.Count > 0)
                root = wrap(MimeMultiPartType.Related, new[] { root }.Concat(InlineAttachments));
            if (Attachments.Count > 0)
                root = wrap(MimeMultiPartType.Mixed, new[] { root }.Concat(Attachments));
            // Two views and one attachment give mixed[alternative[view, view], attachment]. One
            // attachment and no views give the attachment itself, since wrap drops the null root.
            // Empty lists give an empty plain-text view.
            root = root ?? MimePart.CreateView(MimeViewType.PlainText, string.Empty);

            int index = 0;
            if (_header != null)
                foreach (var h in _header.Where(h => !h.HeaderName.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
                                                  && !h.HeaderName.Equals(MimeHeaderNames.MimeVersion, StringComparison.OrdinalIgnoreCase)))
                    root.Header.Insert(index++, h);
            // index counts the copied headers, so MIME-Version lands right after them and ahead of
            // whatever the root header already held.
            root.Header.Insert(index, new UnstructuredHeader(MimeHeaderNames.MimeVersion, "1.0"));
            return root;
        }

        private static MimePart wrap(MimeMultiPartType type, IEnumerable<MimePart> parts)
        {
            var list = parts.Where(p => p != null).ToList();
            if (list.Count <= 1)
                return list.FirstOrDefault();
            var multiPart = MimeMultiPart.Create(type);
            multiPart.Parts.AddRange(list);
            return multiPart;
        }
    }
}
