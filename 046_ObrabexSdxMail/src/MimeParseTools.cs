/*
 * Static helpers for headers and messages: address-list parsing on top of a quote- and
 * bracket-aware splitter, RFC 2047 encoded-word decoding and encoding, and RFC 2822 date reading.
 * Also here are transfer-encoding name mapping, base64 and quoted-printable decoding, boundary
 * generation and cid/mid URL escaping. No state is kept apart from the compiled encoded-word
 * pattern, and address parsing reports bad input by throwing MimeParseException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Parsing and encoding helpers for MIME headers and bodies.
    /// </summary>
    public static class MimeParseTools
    {
        /// <summary>
        /// The groups are the charset, B or Q, and the encoded text. Whitespace between two
        /// adjacent encoded-words is matched too, so it vanishes when they are decoded and joined,
        /// as RFC 2047 requires.
        /// </summary>
        private static readonly Regex s_encodedWord = new Regex(@"=\?([^?\s]+)\?([bBqQ])\?([^?\s]*)\?=(\s+(?==\?))?");

        /// <summary>
        /// A Message-ID or Content-ID as used in "cid:"/"mid:" URLs (RFC 2392): without angle
        /// brackets, characters not allowed in a URL percent-escaped.
        /// </summary>
        public static string ConvertToRfc2392Url(string id)
        {
            if (id == null)
                return null;
            var sb = new StringBuilder();
            // Each UTF-8 byte is kept only when it is printable ASCII outside the listed
            // characters. Anything else, space and non-ASCII included, becomes %XX in uppercase
            // hex, e.g. "<a b@c>" gives a%20b@c.
            foreach (byte b in Encoding.UTF8.GetBytes(id.Trim().Trim('<', '>')))
            {
                if (b > 32 && b < 127 && "%\"<>\\^`{|}#[]".IndexOf((char)b) < 0)
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        public static string TransferEncodingToString(ContentTransferEncoding encoding)
        {
            // Default, SevenBit, Unknown and any other value not listed all write as 7bit.
            switch (encoding)
            {
                case ContentTransferEncoding.EightBit: return "8bit";
                case ContentTransferEncoding.Binary: return "binary";
                case ContentTransferEncoding.Base64: return "base64";
                case ContentTransferEncoding.QuotedPrintable: return "quoted-printable";
                case ContentTransferEncoding.UUEncode: return "x-uuencode";
                default: return "7bit";
            }
        }

        /// <summary>Empty text reads as Default, an unknown token as Unknown.</summary>
        public static ContentTransferEncoding TransferEncodingFromString(string value)
        {
            switch ((value ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "": return ContentTransferEncoding.Default;
                case "7bit": return ContentTransferEncoding.SevenBit;
                case "8bit": return ContentTransferEncoding.EightBit;
                case "binary": return ContentTransferEncoding.Binary;
                case "base64": return ContentTransferEncoding.Base64;
                case "quoted-printable": return ContentTransferEncoding.QuotedPrintable;
                // Three spellings are accepted for uuencode, but TransferEncodingToString writes
                // only x-uuencode.
                case "x-uuencode": case "uuencode": case "x-uue": return ContentTransferEncoding.UUEncode;
                default: return ContentTransferEncoding.Unknown;
            }
        }

        /// <summary>
        /// Parses a comma separated address list ("Name" &lt;a@b&gt;, c@d, group: e@f;).
        /// Throws MimeParseException for an entry that is not an address.
        /// </summary>
        public static MimeAddress[] ParseRecipientList(string text, MimeAddressParsingOptions options)
        {
            var result = new List<MimeAddress>();
            // split cuts at ',' and ';' outside quotes, angle brackets and parentheses, so a
            // group's closing ';' leaves an empty entry that is skipped below.
            foreach (var entry in split(text ?? string.Empty))
            {
                string item = entry.Trim();
                string comment = null;
                int open = indexOutsideQuotes(item, '(');
                // A parenthesised comment is removed from the entry and kept as a fallback display
                // name: "a@b (Ann)" gives address a@b, name Ann.
                if (open >= 0)
                {
                    if ((options & MimeAddressParsingOptions.PermitParentheses) == 0)
                        throw new MimeParseException("Comments are not permitted in addresses: " + item);
                    int close = item.IndexOf(')', open);
                    if (close < 0) close = item.Length - 1;
                    comment = item.Substring(open + 1, close - open - 1).Trim();
                    item = (item.Substring(0, open) + item.Substring(close + 1)).Trim();
                }

                // "group:" prefix
                int colon = indexOutsideQuotes(item, ':');
                int lt = indexOutsideQuotes(item, '<');
                int at = item.IndexOf('@');
                // A leading "group:" is cut only when its colon comes before any '<' and any '@',
                // so a colon in the address part is left alone.
                if (colon >= 0 && (lt < 0 || colon < lt) && (at < 0 || at > colon))
                    item = item.Substring(colon + 1).Trim();
                if (item.Length == 0)
                    continue;

                string address, display = null;
                lt = indexOutsideQuotes(item, '<');
                // With angle brackets, the address is their content and the unquoted text before
                // them is the display name. Without them, the whole entry is the address.
                if (lt >= 0)
                {
                    int gt = item.IndexOf('>', lt);
                    if (gt < 0)
                        throw new MimeParseException("Missing '>' in address: " + item);
                    address = item.Substring(lt + 1, gt - lt - 1).Trim();
                    display = unquote(item.Substring(0, lt).Trim());
                    if (address.Length == 0 && (options & (MimeAddressParsingOptions.AllowEmptyAddresses | MimeAddressParsingOptions.AllowNullAddresses)) == 0)
                        throw new MimeParseException("Empty address: " + item);
                }
                else
                    address = item;

                // A non-empty address needs '@' after at least one character and something after
                // the '@'. It must contain no blanks, quotes, commas or angle brackets.
                if (address.Length > 0 && (address.IndexOf('@') <= 0 || address.EndsWith("@") || address.IndexOfAny(new[] { ' ', '\t', '"', ',', '<', '>' }) >= 0))
                    throw new MimeParseException("Invalid address: " + item);
                if (string.IsNullOrEmpty(display))
                    display = comment;
                if (display != null && (options & MimeAddressParsingOptions.DecodeEncodedWords) != 0)
                    display = DecodeEncodedWords(display);
                // An empty address, allowed only through the options checked above, and an empty
                // display name are both stored as null.
                result.Add(new MimeAddress(address.Length == 0 ? null : address, string.IsNullOrEmpty(display) ? null : display));
            }
            return result.ToArray();
        }

        public static string GenerateBoundary()
        {
            // The 32 hex digits of a fresh GUID make each boundary distinct. Its '=' makes
            // StructuredHeader.quote wrap it in quotes when written as a parameter.
            return "----=_Part_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// ASCII text is returned as it is; other text becomes RFC 2047 UTF-8 encoded-words.
        /// </summary>
        public static string EncodeMimeAddressString(string text)
        {
            if (text == null || !Regex.IsMatch(text, @"[^\x20-\x7E]"))
                return text;
            var sb = new StringBuilder();
            for (int i = 0, len; i < text.Length; i += len)
            {
                // Text is cut into pieces of at most 30 UTF-16 chars, each its own base64 word,
                // joined by spaces. A piece is shortened by one when it would end on a high
                // surrogate, so no surrogate pair is split across words.
                len = Math.Min(30, text.Length - i);
                if (len < text.Length - i && char.IsHighSurrogate(text[i + len - 1])) len--;
                if (sb.Length > 0) sb.Append(' ');
                sb.Append("=?utf-8?B?").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(text.Substring(i, len)))).Append("?=");
            }
            return sb.ToString();
        }

        public static DateTime ConvertFromDateTimeOffset(DateTimeOffset date)
        {
            // Converts to the local time zone of the machine running the code; the original offset
            // is not kept.
            return date.LocalDateTime;
        }

        /// <summary>
        /// Decodes RFC 2047 encoded-words; a word with an unknown charset is left as it is.
        /// </summary>
        public static string DecodeEncodedWords(string text)
        {
            if (text == null || text.IndexOf("=?", StringComparison.Ordinal) < 0)
                return text;
            return s_encodedWord.Replace(text, m =>
            {
                try
                {
                    // Text after '*' in the charset is an RFC 2231 language tag and is dropped
                    // before the lookup. In Q encoding, '_' stands for a space.
                    var enc = Encoding.GetEncoding(m.Groups[1].Value.Split('*')[0]);
                    var data = m.Groups[3].Value;
                    if (m.Groups[2].Value.ToUpperInvariant() == "B")
                        return enc.GetString(DecodeBase64(Encoding.ASCII.GetBytes(data)));
                    return enc.GetString(DecodeQuotedPrintable(Encoding.ASCII.GetBytes(data.Replace('_', ' '))));
                }
                catch (ArgumentException)
                {
                    return m.Value;
                }
            });
        }

        /// <summary>
        /// RFC 2822 date ("Tue, 1 Jul 2003 10:52:37 +0200"); null when it cannot be read.
        /// </summary>
        public static DateTimeOffset? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // The text is normalised for the exact formats. Comments and the weekday before the
            // comma are removed, blanks are collapsed, GMT/UTC/UT/Z become +0000, and +0200
            // becomes +02:00 for zzz. "Tue, 1 Jul 2003 10:52:37 +0200 (CEST)" becomes "1 Jul 2003
            // 10:52:37 +02:00".
            var s = Regex.Replace(text, @"\([^)]*\)", " ").Trim();
            int comma = s.IndexOf(',');
            if (comma >= 0) s = s.Substring(comma + 1);
            s = Regex.Replace(s.Trim(), @"\s+", " ");
            s = Regex.Replace(s, @"\s(GMT|UTC|UT|Z)$", " +0000", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"([+-]\d\d)(\d\d)$", "$1:$2");
            DateTimeOffset result;
            // When no exact format fits, the unmodified text is given to the general parser as a
            // last try.
            if (DateTimeOffset.TryParseExact(s, new[] { "d MMM yyyy H:m:s zzz", "d MMM yyyy H:m zzz", "d MMM yy H:m:s zzz" },
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result)
                || DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
                return result;
            return null;
        }

        /// <summary>Base64 that skips line breaks and characters outside the alphabet.</summary>
        internal static byte[] DecodeBase64(byte[] data)
        {
            var sb = new StringBuilder(data.Length);
            foreach (byte b in data)
            {
                char c = (char)b;
                // Decoding stops at the first padding '='. Other bytes outside the alphabet, such
                // as line breaks, are skipped.
                if (c == '=') break;
                if (c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || c == '+' || c == '/')
                    sb.Append(c);
            }
            // A remainder of one character cannot hold a byte, so it is dropped. The rest is
            // padded to a multiple of four, e.g. six kept characters get two '='.
            if (sb.Length % 4 == 1) sb.Length--;
            while (sb.Length % 4 != 0) sb.Append('=');
            return Convert.FromBase64String(sb.ToString());
        }

        internal static byte[] DecodeQuotedPrintable(byte[] data)
        {
            var ms = new MemoryStream(data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                int hi, lo;
                // "=41"-style escapes become one byte. An '=' before a line end is a soft break
                // and is dropped with that line end. Any other '=' is copied as it is.
                if (data[i] != '=')
                    ms.WriteByte(data[i]);
                else if (i + 2 < data.Length && (hi = hex(data[i + 1])) >= 0 && (lo = hex(data[i + 2])) >= 0)
                {
                    ms.WriteByte((byte)(hi * 16 + lo));
                    i += 2;
                }
                else if (i + 1 < data.Length && (data[i + 1] == '\r' || data[i + 1] == '\n'))
                    i += data[i + 1] == '\r' && i + 2 < data.Length && data[i + 2] == '\n' ? 2 : 1; // soft line break
                else
                    ms.WriteByte(data[i]);
            }
            return ms.ToArray();
        }

        private static int hex(byte b)
        {
            // Returns the value of one hex digit in either case, or -1 for any other byte.
            return b >= '0' && b <= '9' ? b - '0' : b >= 'A' && b <= 'F' ? b - 'A' + 10 : b >= 'a' && b <= 'f' ? b - 'a' + 10 : -1;
        }

        private static IEnumerable<string> split(string text)
        {
            var sb = new StringBuilder();
            bool quoted = false;
            int angle = 0, paren = 0;
            foreach (char c in text)
            {
                // Quotes toggle only outside parentheses, so a quote inside a comment does not
                // start a quoted string.
                if (c == '"' && paren == 0) quoted = !quoted;
                else if (!quoted && c == '<') angle++;
                else if (!quoted && c == '>' && angle > 0) angle--;
                else if (!quoted && c == '(') paren++;
                else if (!quoted && c == ')' && paren > 0) paren--;
                else if (!quoted && angle == 0 && paren == 0 && (c == ',' || c == ';'))
                {
                    yield return sb.ToString();
                    sb.Clear();
                    continue;
                }
                sb.Append(c);
            }
            yield return sb.ToString();
        }

        private static int indexOutsideQuotes(string s, char ch)
        {
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                // Each '"' switches between inside and outside a quoted string; only matches
                // outside count.
                if (s[i] == '"') quoted = !quoted;
                else if (!quoted && s[i] == ch) return i;
            }
            return -1;
        }

        private static string unquote(string s)
        {
            // Strips the surrounding quotes and undoes the \" and \\ escapes; text without
            // surrounding quotes is returned as given.
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                return s.Substring(1, s.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
            return s;
        }
    }
}
