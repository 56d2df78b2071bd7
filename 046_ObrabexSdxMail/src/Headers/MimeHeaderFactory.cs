/*
 * Turns an unfolded "Name: body" header line into a typed MimeHeader. Parse splits the line at its
 * first colon, trims both halves and asks TryCreate for a typed header, falling back to
 * UnstructuredHeader for any other name. TryCreate compares the name case-insensitively against a
 * fixed set of header names. The Create methods build headers for writing rather than parsing.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Mail.Headers
{
    /// <summary>
    /// Creates the typed header for a header name.
    /// </summary>
    public static class MimeHeaderFactory
    {
        /// <summary>
        /// Each of these names yields a RecipientListHeader; they are compared case-insensitively
        /// through named.
        /// </summary>
        private static readonly string[] s_recipientHeaders =
        {
            MimeHeaderNames.From, MimeHeaderNames.To, MimeHeaderNames.Cc, MimeHeaderNames.Bcc, MimeHeaderNames.Sender,
            MimeHeaderNames.ReplyTo, MimeHeaderNames.ReturnPath, MimeHeaderNames.XSender, MimeHeaderNames.XReceiver,
            MimeHeaderNames.EnvelopeTo, MimeHeaderNames.XOrgBcc
        };

        /// <summary>
        /// Parses "Name: body" (unfolded). Throws MimeParseException when there is no name.
        /// </summary>
        public static MimeHeader Parse(string header)
        {
            int colon = header == null ? -1 : header.IndexOf(':');
            // colon <= 0 covers both a missing colon and a line that starts with one. A name of
            // only blanks also throws: "  : x" has its colon at 2, but the trimmed name is empty.
            if (colon <= 0 || header.Substring(0, colon).Trim().Length == 0)
                throw new MimeParseException("Invalid header: " + header);
            string name = header.Substring(0, colon).Trim();
            // Only the first colon splits, so "Subject: a: b" gives the name "Subject" and the
            // body "a: b".
            string body = header.Substring(colon + 1).Trim();
            // Every typed header is a MimeHeader, so null here comes only from an unknown name.
            return TryCreate<MimeHeader>(name, body) ?? new UnstructuredHeader(name, body);
        }

        /// <summary>
        /// Returns the typed header for a known name, or null for another name or another type than T.
        /// </summary>
        public static T TryCreate<T>(string name, string body) where T : MimeHeader
        {
            MimeHeader h = null;
            if (named(name, MimeHeaderNames.ContentType)) h = new ContentTypeHeader(body);
            else if (named(name, MimeHeaderNames.ContentDisposition)) h = new ContentDispositionHeader(body);
            else if (named(name, MimeHeaderNames.ContentTransferEncoding)) h = new ContentTransferEncodingHeader(body);
            else if (named(name, MimeHeaderNames.MessageId) || named(name, MimeHeaderNames.ContentId)) h = new IdHeader(name, body);
            else if (named(name, MimeHeaderNames.Date)) h = new DateHeader(name, body);
            else if (Array.Exists(s_recipientHeaders, x => named(name, x))) h = new RecipientListHeader(name, body);
            // Returns null when the built header is not a T: TryCreate<DateHeader>("To", body)
            // builds a RecipientListHeader and returns null.
            return h as T;
        }

        public static RecipientListHeader CreateRecipientListHeader(string name, IEnumerable<MimeAddress> addresses)
        {
            return new RecipientListHeader(name, addresses);
        }

        public static IdHeader CreateIdHeader(string name, string id)
        {
            // Surrounding blanks and existing angle brackets are stripped before one pair is
            // added, so "<a@b>" and "a@b" both become "<a@b>".
            return new IdHeader(name, "<" + id.Trim().Trim('<', '>') + ">");
        }

        /// <summary>
        /// Text that is not ASCII is written as RFC 2047 encoded-words.
        /// </summary>
        public static UnstructuredHeader CreateUnstructuredHeader(string name, string value)
        {
            return new UnstructuredHeader(name, MimeParseTools.EncodeMimeAddressString(value));
        }

        private static bool named(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
