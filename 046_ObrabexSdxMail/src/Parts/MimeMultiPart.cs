/*
 * Represents a multipart MIME container that holds an ordered list of child parts. It is either
 * parsed from a reader or created empty with a freshly generated boundary. Read scans boundary
 * lines, builds each child from its headers through the factory, hands it this part's boundary as
 * its parent boundary and lets it read its own body, which is how nesting recurses. Write emits
 * the children between delimiter lines, and disposing this part disposes every child.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Streams;

namespace Obrabex.Sdx.Mail.Parts
{
    /// <summary>
    /// Specificaion, see http://www.faqs.org/rfcs/rfc2046.html
    /// </summary>
    public class MimeMultiPart : MimePart
    {
       
        /// <summary>
        /// Holds the children in the order they were read or added, and that order is the order
        /// Write uses. Parts exposes this same list, so callers add children to it directly.
        /// </summary>
        readonly List<MimePart> _mimeParts = new List<MimePart>();

        /// <summary>
        /// Used only by Create, which then sets the content type and the boundary.
        /// </summary>
        MimeMultiPart()
        {
            
        }

        internal MimeMultiPart(MimeHeaders header)
            : base(header)
        {
        }

        /// <summary>
        /// Generates a multipart/* mime part ready to accommodate new sub-parts
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static MimeMultiPart Create(string type)
        {
            // The name is matched case-insensitively, so "Mixed" works, while an unrecognized name
            // such as "digest" maps to Unknown and makes Create throw.
            return Create(parsePartType(type));
        }

        /// <summary>
        /// Generates a multipart/* mime part ready to accommodate new sub-parts
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static MimeMultiPart Create(MimeMultiPartType type)
        {
            var rootPart = new MimeMultiPart();
            // Unknown, like any other value not listed, falls to the default branch and throws.
            switch (type)
            {
                case MimeMultiPartType.Alternative:
                    rootPart.ContentType = new ContentTypeHeader("multipart/alternative");
                    break;
                case MimeMultiPartType.Mixed:
                    rootPart.ContentType = new ContentTypeHeader("multipart/mixed");
                    break;
                case MimeMultiPartType.Related:
                    rootPart.ContentType = new ContentTypeHeader("multipart/related");
                    break;
                case MimeMultiPartType.Report:
                    rootPart.ContentType = new ContentTypeHeader("multipart/report");
                    break;
                default:
                    throw new InvalidOperationException("Unknown multipart type");
            }

            // The boundary is set once the header exists; both Read and Write build their
            // delimiter lines from it.
            rootPart.ContentType.Boundary = MimeParseTools.GenerateBoundary();
            return rootPart;
        }

        public MimeMultiPartType MultiPartType
        {
            get
            {
                // Derived on every call from the header subtype, so "RELATED" gives Related.
                return parsePartType(this.ContentType.SubType);
            }
        }

        public List<MimePart> Parts
        {
            get { return _mimeParts; }
        }

        /// <summary>
        /// Yields in pre-order: for mixed(alternative(text, html), attachment) the order is mixed,
        /// alternative, text, html, attachment.
        /// </summary>
        public override IEnumerable<MimePart> GetPartsRecursive()
        {
            yield return this;
            foreach (var p in _mimeParts)
            {
                foreach (var sp in p.GetPartsRecursive())
                {
                    yield return sp;
                }
            }
        }

        static MimeMultiPartType parsePartType(string type)
        {
            switch (type.ToLower())
            {
                case "alternative":
                    return MimeMultiPartType.Alternative;
                case "mixed":
                    return MimeMultiPartType.Mixed;
                case "related":
                    return MimeMultiPartType.Related;
                case "report":
                    return MimeMultiPartType.Report;
                default:
                    return MimeMultiPartType.Unknown;
            }
        }

        /// <summary>
        /// Children follow whatever base.Write emits. With boundary "b1", each child is preceded by
        /// "--b1", and the output ends with "--b1--" and then an empty line.
        /// </summary>
        public override void Write(Stream writer, Predicate<MimeHeader> headerFilter)
        {
            base.Write(writer, headerFilter);

            foreach (var part in this.Parts)
            {
                StreamHelper.WriteAsciiLine(writer, "--" + ContentType.Boundary);
                // The header filter is not passed down, so children are written with a null
                // filter.
                part.Write(writer, null);
            }
            StreamHelper.WriteAsciiLine(writer, "--" + ContentType.Boundary + "--");
            StreamHelper.WriteAsciiLine(writer);
        }


        internal override void Read(MimeReader reader)
        {
            // The part's content stream is taken from the reader before any child line is
            // consumed.
            var contentStream = reader.GetPartStream(ContentType.Boundary);
            SetContent(contentStream, false);

            var myBoundary = string.Format("--{0}", ContentType.Boundary);
            var myEOF = string.Format("--{0}--", ContentType.Boundary);
            string parentEOF = null;
            // For a top-level part parentEOF stays null, and since the loop only sees non-null
            // lines, only this part's own closing delimiter ends it.
            if (ParentBoundary != null)
            {
                parentEOF = string.Format("--{0}--", ParentBoundary);
            }

            string fullLineText = null;
            while ((fullLineText = reader.ReadLineForBoundary()) != null)
            {
                // With boundary "inner" inside "outer", "--inner" starts a child, "--inner--" or
                // "--outer--" stops the loop, and any other line, such as preamble text, is
                // skipped.
                if (fullLineText == myBoundary)
                {
                    var newPart = MimePartFactory.CreatePart(reader.ReadHeader());
                    // Attachments directly under a mixed part get a false inline hint, which
                    // TryIsInline uses only when neither a disposition nor a Content-ID decides.
                    if (newPart is MimeAttachmentPart && this.MultiPartType == MimeMultiPartType.Mixed)
                    {
                        // Mixed is more like an MIME-alternative than
                        // the pure spec specifies... const.
                        ((MimeAttachmentPart)(newPart)).SetInlineHint(false);
                    }

                    // Set before the child reads, so a nested multipart child can stop at this
                    // part's closing delimiter.
                    newPart.ParentBoundary = this.ContentType.Boundary;
                    newPart.Read(reader);
                    _mimeParts.Add(newPart);

                }
                else if (fullLineText == myEOF || fullLineText == parentEOF)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Children are disposed before the base releases this part's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var part in Parts)
                {                    
                    part.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    }

}
