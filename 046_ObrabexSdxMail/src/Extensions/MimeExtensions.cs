using Obrabex.Common.Crypto;
using Obrabex.Common.Crypto.Streams;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.Mail.Extensions
{
    /// <summary>
    /// Provides various extension methods to the base MIME package.
    /// </summary>
    public static class MimeExtensions
    {
        #region Receipients
        /// <summary>
        /// Remove entries from the messages recpipient list, optionally return the removed recipients
        /// </summary>
        /// <param name="message">containing the header we want to clone</param>
        /// <param name="remove">function to determine whether to remove a recipient</param>
        public static List<MimeAddress> RemoveRecipients(this MimeMessage message, Predicate<MimeAddress> remove)
        {
            var header = message.Header;
            if (header == null)
                return null;
            return RemoveRecipients(header, remove);
        }

        /// <summary>
        /// Remove entries from the messages recpipient list, optionally return the removed recipients
        /// </summary>
        /// <param name="header"></param>
        /// <param name="remove">function to determine whether to remove a recipient</param>
        public static List<MimeAddress> RemoveRecipients(this MimeHeaders header, Predicate<MimeAddress> remove)
        {
            var removed = new List<MimeAddress>();

            // previous gateway installation may already have been here before
            if (header.Find("X-Receiver") != null)
                removed.AddRange(removeFromHeader(header, "X-Receiver", remove));
            else if (header.Find("Envelope-To") != null)
            {
                // Envelope-To results return at once, so no X-Receiver marker is added in this
                // branch.
                removed.AddRange(removeFromHeader(header, "Envelope-To", remove));
                return removed;
            }
            else
            {
                // we need to know a full recipient list to calculate the undisclosed recipients
                var recipients = header.GetRecipients(RecipientTypes.All);
                // Each kept recipient goes into its own X-Receiver header at index 0, so they end
                // up in reverse order at the top of the headers.
                foreach (var recipient in recipients)
                {
                    // if remove delegate returns true, remove it
                    if (remove(recipient)) removed.Add(recipient);
                    // otherwise add it to the X-Receiver header
                    else header.Insert(0, MimeHeaderFactory.CreateRecipientListHeader("X-Receiver", new[] { recipient }));
                }
            }
            // insert NULL list so we know we've processed this
            if (header.Find("X-Receiver") == null)
                header.Insert(0, MimeHeaderFactory.CreateRecipientListHeader("X-Receiver", new[] { MimeAddress.NullAddress }));
            // The caller gets only the removed addresses; the message header itself has been
            // changed in place.
            return removed;
        }

        private static List<MimeAddress> removeFromHeader(MimeHeaders mimeHeaders, string hdrName, Predicate<MimeAddress> remove)
        {
            List<MimeAddress> removed = new List<MimeAddress>();
            for (int i = 0; i < mimeHeaders.Count; i++)
            {
                if (!(mimeHeaders[i] is RecipientListHeader h) || !hdrName.Equals(h.HeaderName, StringComparison.OrdinalIgnoreCase))
                    continue;
                for (int j = 0; j < h.Count; j++)
                {
                    if (remove.Invoke(h[j]))
                    {
                        removed.Add(h[j]);
                        // Decrement j so that the entry shifted into slot j after removal is still
                        // tested.
                        h.RemoveAt(j--);
                    }
                }
                // A header left with no addresses is dropped, and i is stepped back so the next
                // header is not skipped.
                if (h.Count == 0)
                    mimeHeaders.RemoveAt(i--);
            }
            return removed;
        }
        #endregion

        #region MessageId
        /// <summary> Returns a safe message-id for the given message
        /// This will either be the existing <see cref="MimeHeaders.MessageId"/> or
        /// a generated pseudo message-id based upon a hash of the message headers.
        /// </summary>
        /// <remarks>
        /// Use this method if you need to record a message-id that may or not exist
        /// for logging purposes.
        /// <para/>
        /// Callers should not attempt to parse the result of this method.
        /// This is not a valid email address and will cause <see cref="MimeAddress"/>
        /// to fail parsing it.
        /// </remarks>
        /// <param name="msg">Message to extract the Message-Id from</param>
        /// <returns>Message-Id for the message, or the special pseudo "unknown@{hash}.gateway"</returns>
        public static string GetSafeMessageId(this MimeMessage msg)
        {
            if (msg == null)
                return "<n-a>";

            if (msg.Header == null)
                return $"unknown@{msg.GetHashCode():X}.gateway";

            return msg.Header.GetSafeMessageId();
        }

        /// <summary> Returns a safe message-id for the given message header.
        /// This will either be the existing <see cref="MimeHeaders.MessageId"/> or
        /// a generated pseudo message-id based upon a hash of the message headers.
        /// </summary>
        /// <remarks>
        /// Use this method if you need to record a message-id that may or not exist
        /// for logging purposes.
        /// <para/>
        /// Callers should not attempt to parse the result of this method.
        /// This is not a valid email address and will cause <see cref="MimeAddress"/>
        /// to fail parsing it.
        /// </remarks>
        /// <param name="hdr">MIME header to extract the Message-Id from</param>
        /// <returns>Message-Id for the message, or the special pseudo "unknown@{hash}.gateway"</returns>
        public static string GetSafeMessageId(this MimeHeaders hdr)
        {
            if (hdr == null)
                return null;

            if (!string.IsNullOrEmpty(hdr.MessageId))
                return hdr.MessageId;

            // otherwise use some hash value

            var hashData = new StringBuilder();
            foreach (var header in hdr)
            {
                // Only Date, Received and Subject go into the hash input, so a message without a
                // Message-Id yields the same pseudo id each time these headers are unchanged.
                if (header.HeaderName.Equals("Date", StringComparison.OrdinalIgnoreCase) ||
                    header.HeaderName.Equals("Received", StringComparison.OrdinalIgnoreCase) ||
                    header.HeaderName.Equals("Subject", StringComparison.OrdinalIgnoreCase))
                    hashData.AppendLine(header.Body);
            }
            if (hashData.Length > 0)
            {
                // An X-Sender without '@' is not used; From is used instead, or an empty line when
                // neither is available, so the hash input keeps the same line layout.
                if (hdr.XSender != null && hdr.XSender.Address != null && hdr.XSender.Address.Contains("@"))
                    hashData.AppendLine(hdr.XSender.Address);
                else if (hdr.From != null && hdr.From.Address != null)
                    hashData.AppendLine(hdr.From.Address);
                else
                    hashData.AppendLine("");
                // The hash is taken over UTF-16 bytes with seed 0; changing the encoding or the
                // seed changes every pseudo id logged from now on.
                var hash = Checksums.Murmur3Hash_128(Encoding.Unicode.GetBytes(hashData.ToString()), 0ul);
                return $"unknown@{hash:n}.gateway";
            }
            else
            {
                // When none of the hashed headers are present, the result comes from the object
                // hash code, so it is not stable between runs or between copies of the header.
                return $"unknown@{hdr.GetHashCode():X}.gateway";
            }
        }
        #endregion

        #region Envelope Sender (X-Sender)

        private static string nullOrEmpty(string s)
        {
            // Maps "" to null so that the ?? fallbacks in the SRS branch also apply to empty
            // tokens.
            return s != null && s.Length == 0 ? null : s;
        }

        /// <summary>
        /// Get the X-Sender value from the message
        /// </summary>
        /// <param name="msg">message containing our X-Sender header</param>
        /// <param name="verpRegex">sender verp regex pattern</param>
        /// <param name="unwrap">whether to unwrap encapsulate an sender if found or not</param>
        public static MimeAddress GetXSender(this MimeMessage msg, Regex verpRegex, bool unwrap = true)
        {
            return msg?.Header.GetXSender(verpRegex, unwrap);
        }

        /// <summary>
        /// Get the X-Sender value from the message headers
        /// </summary>
        /// <param name="hdr">header containing our X-Sender header</param>
        /// <param name="verpRegex">sender verp regex pattern</param>
        /// <param name="unwrap">whether to unwrap encapsulate an sender if found or not</param>
        public static MimeAddress GetXSender(this MimeHeaders hdr, Regex verpRegex, bool unwrap = true)
        {
            if (hdr == null)
                return null;

            var xs = hdr.XSender;

            // Unwrapping is tried only when an address is present; otherwise the raw X-Sender,
            // which may be null, is returned.
            if (xs?.HasAddress == true && unwrap)
            {
                var addr = xs.Address;
                var atIndex = addr.IndexOf('@');

                // handle SRS
                // see:
                // - http://ses.symlabs.net/draft-ietf-mailrelay-srs-00.html
                // - http://tools.ietf.org/html/draft-ietf-mailrelay-srs-03
                if (addr.Length > 4 && addr.StartsWith("SRS") &&
                    char.IsDigit(addr[3]) && atIndex != -1)
                {
                    var separator = addr[4];
                    if (separator == '=' || separator == '+' || separator == '-')
                    {
                        var tokens = addr.Substring(0, atIndex).Split(separator);
                        // At least three tokens are needed so that both the domain and local part
                        // positions exist; with fewer the address is returned unchanged.
                        if (tokens.Length > 2)
                        {
                            return new MimeAddress((nullOrEmpty(tokens[tokens.Length - 1]) ?? xs.Address) + "@" + (nullOrEmpty(tokens[tokens.Length - 2]) ?? xs.Domain));
                        }
                    }
                }

                if (addr.Length > 5 && addr.StartsWith("prvs=", StringComparison.OrdinalIgnoreCase) &&
                    atIndex != -1)
                {
                    var tokens = addr.Substring(0, atIndex).Split(new[] { '=' }, 3);
                    if (tokens.Length > 2)
                    {
                        return new MimeAddress(tokens[2] + addr.Substring(atIndex));
                    }
                }

                // Replace X-Sender with FROM for our VERPed bounces
                if (verpRegex != null && verpRegex.IsMatch(addr) && hdr.From?.Address != null)
                {
                    // The VERP sender is replaced by From only when both split into exactly two
                    // parts on '@' and their domains match without regard to case; otherwise the
                    // X-Sender is kept.
                    var fromAddressTokens = xs.Address.Split('@');
                    var headerAddressTokens = hdr.From.Address.Split('@');
                    if (fromAddressTokens.Length == 2 && headerAddressTokens.Length == 2 &&
                        fromAddressTokens[1].Equals(headerAddressTokens[1], StringComparison.OrdinalIgnoreCase))
                    {
                        return new MimeAddress(hdr.From.Address);
                    }
                }
            }

            return xs;
        }

        /// <summary>
        /// Get the X-Sender address from the message.If no envelope sender is found or parsable, return the From address instead.
        /// </summary>
        /// <param name="msg">message containing our X-Sender header</param>
        /// <param name="verpRegex">sender verp regex pattern</param>
        /// <param name="unwrapSender">whether to unwrap encapsulate an sender if found or not</param>
        public static string GetXSenderOrFromAddress(this MimeMessage msg, Regex verpRegex, bool unwrapSender = true)
        {
            return msg?.Header.GetXSenderOrFromAddress(verpRegex, unwrapSender);
        }

        /// <summary>
        /// Get the X-Sender address from the message headers. If no envelope sender is found or parsable, return the From address instead.
        /// </summary>
        /// <param name="hdr">header containing our X-Sender header</param>
        /// <param name="verpRegex">sender verp regex pattern</param>
        /// <param name="unwrapSender">whether to unwrap encapsulate an sender if found or not</param>
        public static string GetXSenderOrFromAddress(this MimeHeaders hdr, Regex verpRegex, bool unwrapSender = true)
        {
            if (hdr == null)
                return null;

            var xSender = hdr.GetXSender(verpRegex, unwrapSender);
            // A non-null X-Sender wins even if its Address is null or empty.
            if (xSender != null)
                return xSender.Address;

            // Use FROM instead for journal reports.
            if (hdr.From != null && !hdr.Contains("X-Receiver"))
                return hdr.From.Address;

            return null;
        }
        #endregion

        #region Message Headers
        /// <summary>
        /// Remove a DKIM header from message headers (if present)
        /// </summary>
        /// <param name="message">message whose header to remove</param>
        public static void RemoveDkimSignature(this MimeMessage message)
        {
            message?.Header.RemoveDkimSignature();
        }

        /// <summary>
        /// Remove a DKIM header (if present)
        /// </summary>
        /// <param name="headers">header to remove the signature from</param>
        public static void RemoveDkimSignature(this MimeHeaders headers)
        {
            headers?.Remove("DKIM-Signature");
        }
        #endregion

        #region Misc
        /// <summary>
        /// clone message in-memory types
        /// WARNING: only clones in-memory parts, use <see cref="Message.Clone(string)"/> for message with on-disk parts
        /// </summary>
        /// <param name="message">message to clone</param>
        public static MimeMessage CloneInMemory(this MimeMessage message)
        {
            // Copy by serializing and parsing again; this only works for parts whose content can
            // be written from memory.
            var memStream = new MemoryBlockStream();
            message.Write(memStream);
            memStream.Position = 0;
            return new MimeMessage(memStream, true, true);
        }
        #endregion

        #region Containers
        /// <summary>
        /// find and remove .switch encapsulating attachments
        /// </summary>
        /// <param name="message">message containing attachments to strip</param>
        /// <returns>number of attachments stripped</returns>
        public static int StripSwitch(this MimeMessage message)
        {
            return stripSwitch(message.MimePart);
        }

        /// <summary>
        /// find and remove .switch encapsulating attachments
        /// </summary>
        /// <param name="mimePart">part to strip</param>
        private static int stripSwitch(MimePart mimePart)
        {
            var multiPart = mimePart as MimeMultiPart;
            if (multiPart == null)
                return 0;

            int stripped = 0;
            for (int i = 0; i < multiPart.Parts.Count; i++)
            {
                var att = multiPart.Parts[i] as MimeAttachmentPart;
                if (att != null && att.IsContainer())
                {
                    // Step i back after removal so the following sibling is not skipped; container
                    // parts are removed and not searched further.
                    multiPart.Parts.RemoveAt(i--);
                    stripped++;
                    continue;
                }

                stripped += stripSwitch(multiPart.Parts[i]);
            }

            return stripped;
        }

        /// <summary>
        /// Returns an enumerable all switch file attachments (by extension .switch or  with a SD header)
        /// </summary>
        /// <param name="msg">message to find switch attachments within.</param>
        /// <param name="embeddedMessages">should we also get switches from embedded messages</param>
        /// <param name="recursionLimit">use to prevent endless recursion if we embedded emails within emails</param>
        public static IEnumerable<MimeAttachmentPart> GetContainers(this MimeMessage msg, bool embeddedMessages, int recursionLimit = 10)
        {
            // Each embedded message level uses one unit of the limit; at 0 nothing is returned, so
            // nesting deeper than the limit is silently ignored.
            if (recursionLimit > 0)
            {
                foreach (var attachment in msg.GetExternalAttachments())
                {
                    if (attachment.IsContainer())
                    {
                        yield return attachment;
                    }
                    else if (embeddedMessages && attachment is MimeMessageAttachmentPart embeddedMsg)
                    {
                        foreach (var switchAtt in embeddedMsg.Message.GetContainers(embeddedMessages, recursionLimit - 1))
                        {
                            yield return switchAtt;
                        }
                    }
                }
            }
        }
        #endregion

        #region UUEncode
        /// <summary>
        /// Detect if this message is a UUEncoded MIME message.
        /// </summary>
        /// <param name="message">message to check</param>
        public static bool IsUUEncode(this MimeMessage message)
        {
            // presence of this header indicates we're not UUencoded
            if (message.Header["MIME-Version"] != null)
                return false;

            // until further modification MIME.Net can only handle text/plain messages
            if (message.MimePart.ViewType != MimeViewType.PlainText)
                return false;

            // if we find the start (begin + file mode) and end (single backtick) markers then we're almost definitely UUEncoded
            var sr = new StringReader(message.MimePart.Content);
            string line;
            bool foundUUBegin = false;
            while ((line = sr.ReadLine()) != null)
            {
                if (string.IsNullOrEmpty(line))
                    continue;

                // The cheap StartsWith check comes first, so the regex only runs on lines that
                // could match, such as "begin 644 file.pdf".
                if (line.StartsWith("begin", StringComparison.Ordinal) && Regex.IsMatch(line, @"^begin\s+\d+\b"))
                {
                    foundUUBegin = true;
                }
                else if (foundUUBegin && line.Trim() == "`")
                {
                    // The "end" line must come right after the backtick line; a missing line
                    // counts as empty.
                    line = sr.ReadLine() ?? string.Empty;
                    if (line.Trim() == "end")
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Convert this message from a UUEncoded MIME message to standard MIME
        /// </summary>
        /// <param name="message">message to convert</param>
        public static MimeMessage ConvertFromUUEncode(this MimeMessage message)
        {
            if (message.Header["MIME-Version"] != null)
                return message;

            // until further modification MIME.Net can only handle text/plain messages
            if (message.MimePart.ViewType != MimeViewType.PlainText)
                return message;

            var noUUStr = new StringBuilder();

            var sr = new StringReader(message.MimePart.Content);
            string line;
            var builder = new MimeContentBuilder(message.Header);
            while ((line = sr.ReadLine()) != null)
            {
                // copy empty lines verbatim (only expect empty lines at the end)
                if (string.IsNullOrEmpty(line))
                {
                    noUUStr.AppendLine(line);
                }
                else if (line.StartsWith("begin", StringComparison.Ordinal) && Regex.IsMatch(line, @"^begin\s+\d+\b"))
                {
                    // We're in an attachment block so extract as a file attachment
                    //         file     name
                    // begin 644 <first bit of email subject>.pdf
                    var tokens = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    string filename = null;
                    if (tokens.Length > 2)
                        filename = tokens[2];

                    // parse next few lines until we hit the magic end to the attachment block
                    MemoryStream uudecodedStream = new MemoryStream();
                    ContentDispositionHeader att_cdh;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var elineTrimmed = line.Trim();
                        if (elineTrimmed.Length == 0)
                            continue;

                        // first char indicates the decoded char count per line
                        // NOTE: not checking this matches the number of decoded bytes
                        //       nor checking if the line is a multiple of 4 & has no junk on the end
                        int charsFollowing = elineTrimmed[0] == '`' ? 0 : elineTrimmed[0] - 32;

                        // end marker indicates there are no further lines
                        //   char = ` (backquote)
                        //   next_line_start = end
                        if (charsFollowing == 0)
                        {
                            elineTrimmed = sr.ReadLine();
                            if (elineTrimmed == null)
                                break;
                            else if (elineTrimmed.StartsWith("end"))
                                break;
                            continue;
                        }

                        const byte Mask6bits = 63;

                        // break this line (from the 2nd char, which was the char count) into 4
                        // char blocks. So far so simple ... 4 chars at a time
                        // BUT each 4 char block represents 3 originally encoded bytes which
                        // need to be assembled in a certain way ...

                        int len = elineTrimmed.Length;
                        int lineIndex = 1;

                        while (charsFollowing > 0)
                        {
                            // Characters past the end of the line are read as 0, so short lines
                            // pad with zero bits instead of throwing.
                            byte a = (lineIndex >= len ? (byte)0 : (byte)((elineTrimmed[lineIndex] - 32) & Mask6bits));
                            byte b = (lineIndex + 1 >= len ? (byte)0 : (byte)((elineTrimmed[lineIndex + 1] - 32) & Mask6bits));
                            byte c = (lineIndex + 2 >= len ? (byte)0 : (byte)((elineTrimmed[lineIndex + 2] - 32) & Mask6bits));
                            byte d = (lineIndex + 3 >= len ? (byte)0 : (byte)((elineTrimmed[lineIndex + 3] - 32) & Mask6bits));

                            // Four 6-bit values a,b,c,d give three bytes; the count check stops
                            // writing once the declared length is reached, so the final group can
                            // give 1 or 2 bytes.
                            if (charsFollowing-- > 0) uudecodedStream.WriteByte((byte)(a << 2 | b >> 4));
                            if (charsFollowing-- > 0) uudecodedStream.WriteByte((byte)(b << 4 | c >> 2));
                            if (charsFollowing-- > 0) uudecodedStream.WriteByte((byte)(c << 6 | d));

                            lineIndex += 4;
                        }
                    }

                    uudecodedStream.Position = 0;

                    att_cdh = new ContentDispositionHeader(ContentDispositionType.Attachment);
                    if (filename != null)
                        att_cdh.FileName = filename;
                    builder.Attachments.Add(MimePart.CreateAttachment(new ContentTypeHeader("application/octet-stream"), att_cdh, uudecodedStream));
                }
                else
                {
                    noUUStr.AppendLine(line);
                }
            }

            // When there is no attachment block the original message is returned unchanged, so the
            // text body is not rebuilt.
            if (builder.Attachments.Count == 0)
                return message;

            // add a single cleaned up plain-text body without any UUEncode
            builder.Views.Add(MimePart.CreateView(MimeViewType.PlainText, noUUStr.ToString().Trim()));

            // A new message is built; the original message is never changed.
            return new MimeMessage(builder.Create());
        }
        #endregion

        #region Save
        /// <summary>
        /// Save the attachment to a given stream (with no modification)
        /// </summary>
        /// <param name="attachment">Attachment to save</param>
        /// <param name="outputStream">Stream to write attachment contents to</param>
        public static void Save(this MimeAttachmentPart attachment, Stream outputStream)
        {
            if (attachment == null)
                throw new ArgumentNullException(nameof(attachment));
            if (outputStream == null)
                throw new ArgumentNullException(nameof(outputStream));

            using (var attStream = attachment.CreateContentStreamReader())
                StreamHelper.Copy(attStream, outputStream);
        }
        #endregion

        #region Journal

        /// <summary>
        /// Determines if the message is a journal report.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>True if the message is a journal report, false otherwise.</returns>
        public static bool IsJournalMessage(this MimeMessage message)
        {
            return message != null && message.Header.IsJournalMessage();
        }

        /// <summary>
        /// Determines if headers are for a journal report.
        /// </summary>
        /// <param name="headers">The message headers.</param>
        /// <returns>True if the headers belong to a journal report, false otherwise.</returns>
        public static bool IsJournalMessage(this MimeHeaders headers)
        {
            if (headers == null)
                return false;
            // Check for Exchange 2010/2013 header too
            return headers.Contains("X-MS-Journal-Report")
                || headers.Contains("X-MS-Exchange-Organization-Journal-Report");
        }

        #endregion

        #region Attachments
        /// <summary>
        /// Find if this attachment is a container e.g. SD/ZIP/SWITCH file
        /// </summary>
        /// <param name="attachment">Attachment which may be considered a container</param>
        public static bool IsContainer(this MimeAttachmentPart attachment)
        {
            if (attachment == null)
                return false;

            string filename = attachment.Name;
            if (string.IsNullOrEmpty(filename))
                return false;
            
            // check the extension, then the magic number
            if (filename.EndsWith(".switch", StringComparison.OrdinalIgnoreCase))
            {
                // A .switch file counts as a container only when it has at least 256 bytes and
                // starts with "SD"; shorter files are rejected even if the prefix matches.
                byte[] buf = new byte[256];
                using (var attStream = attachment.CreateContentStreamReader())
                {
                    // according to MSDN, data is read until the no. of bytes requested is read, or EOF is reached
                    int lr;
                    int total = 0;
                    // Read loops because a single Read may return fewer bytes than asked for; it
                    // stops at the buffer size or at end of stream.
                    while (buf.Length - total > 0 && (lr = attStream.Read(buf, total, buf.Length - total)) != 0)
                        total += lr;

                    return total == buf.Length && buf[0] == 'S' && buf[1] == 'D';
                }
            }

            return false;
        }
        #endregion
    }
}
