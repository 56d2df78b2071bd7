/*
 * Pulls the plain-text body out of one MIME entity read from a stream. ExtractText scans the
 * headers byte by byte up to the first empty CRLF line, joining folded lines. It passes each
 * complete header to processHeader, which fills an ExtractionContext. For text/plain, the rest of
 * the stream is decoded as quoted-printable, base64 or raw bytes, then turned into a string with
 * the charset. Any other type, or a stream ending inside the headers, gives null.
 */
using System;
using System.IO;
using System.Text;

namespace Obrabex.Sdx.Common
{
    class MimeTextExtractor
    {
        /// <summary>
        /// Defaults apply when a header is absent: 7bit, text/plain and ascii.
        /// </summary>
        class ExtractionContext
        {
            public string TransferEncoding = "7bit";
            public string ContentType = "text/plain";
            public string Charset = "ascii";
        }

        public static string ExtractText(Stream mime)
        {
            var header = new MemoryStream();

            var ctx = new ExtractionContext();
            // Only CRLF counts as a line end, so a bare LF neither ends a header nor the header
            // block.
            bool lastcr = false;
            bool lastlf = false;
            bool endOfHeaders = false;
            int b = mime.ReadByte();
            while (!endOfHeaders)
            {
                if (b == -1)
                    return null;

                switch (b)
                {
                    case '\r':
                        lastcr = true;
                        // A CR right after CRLF starts the empty line. The continue skips the read
                        // at the loop end, so a byte other than LF is handled on the next pass
                        // rather than lost.
                        if (lastlf)
                        {
                            lastlf = false;
                            b = mime.ReadByte();
                            if (b == '\n')
                                endOfHeaders = true;
                            continue;
                        }
                        break;

                    case '\n':
                        if (lastcr)
                            lastlf = true;
                        lastcr = false;
                        break;

                    default:
                        // A non-blank byte after CRLF starts a new header, so the buffered one is
                        // complete. A space or tab there is a folded continuation, appended
                        // without the line break.
                        if (lastlf && b != ' ' && b != '\t')
                        {
                            processHeader(header.ToArray(), ctx);
                            header.Position = 0;
                            header.SetLength(0);
                        }
                        header.WriteByte((byte)b);
                        lastlf = lastcr = false;
                        break;
                }

                b = mime.ReadByte();
            }

            // The last header is still buffered when the empty line is reached.
            if (header.Length > 0)
            {
                processHeader(header.ToArray(), ctx);
            }

            if (ctx.ContentType.Equals("text/plain", StringComparison.OrdinalIgnoreCase))
            {
                byte[] buffer;

                if (ctx.TransferEncoding.Equals("quoted-printable", StringComparison.OrdinalIgnoreCase))
                {
                    buffer = decodeQP(mime);
                }
                else if (ctx.TransferEncoding.Equals("base64", StringComparison.OrdinalIgnoreCase))
                {
                    var sb = new StringBuilder();
                    while ((b = mime.ReadByte()) != -1)
                    {
                        if (b != '\t' && b != '\r' && b != '\n')
                            sb.Append((char)b);
                    }

                    buffer = Convert.FromBase64String(sb.ToString());
                }
                else
                {
                    // Sizing from Length and Position needs a seekable stream.
                    buffer = new byte[mime.Length - mime.Position];
                    int off = 0;
                    int rd;
                    while ((rd = mime.Read(buffer, off, buffer.Length - off)) != 0)
                    {
                        off += rd;
                    }
                }

                ctx.Charset = ctx.Charset.ToLower();
                Encoding charset;

                // Matching is by substring, so "us-ascii" maps to ASCII. Other names go to
                // Encoding.GetEncoding, which throws for unknown names.
                if (ctx.Charset.Contains("ascii"))
                {
                    charset = Encoding.ASCII;
                }
                else if (ctx.Charset.Contains("utf8") || ctx.Charset.Contains("utf-8"))
                {
                    charset = Encoding.UTF8;
                }
                else if (ctx.Charset.Contains("utf7") || ctx.Charset.Contains("utf-7"))
                {
                    charset = Encoding.UTF7;
                }
                else
                {
                    charset = Encoding.GetEncoding(ctx.Charset);
                }

                var text = charset.GetString(buffer);
                return text;
            }
            return null;
        }

        /// <summary>
        /// Text before the first ':' is the header name. Headers other than Content-Type and
        /// Content-Transfer-Encoding are ignored, as is a header with no ':'.
        /// </summary>
        static void processHeader(byte[] arr, ExtractionContext ctx)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] != ':')
                    continue;

                var key = Encoding.Default.GetString(arr, 0, i).Trim();

                bool contentType = key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase);
                bool contentTeType = key.Equals("Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase);

                if (!contentType && !contentTeType)
                    break;

                string value = string.Empty;
                if (i != arr.Length - 1)
                {
                    value = Encoding.Default.GetString(arr, i + 1, arr.Length - i - 1).Trim();
                }

                if (contentType)
                {
                    // For example, text/plain; charset="utf-8" splits into "text/plain", taken as
                    // the type because it has no '=', and a charset parameter. Trimming its quotes
                    // gives Charset utf-8.
                    foreach (var token in value.Split(';'))
                    {
                        var indx = token.IndexOf('=');

                        if (indx == -1)
                        {
                            ctx.ContentType = token;
                            continue;
                        }

                        var name = token.Substring(0, indx).Trim().ToLower();
                        var val = token.Substring(indx + 1).Trim();
                        if (val.Length == 0)
                            continue;

                        if (val[0] == '\"')
                        {
                            val = val.Trim(new[] { '\"' });
                        }


                        if (name == "charset")
                        {
                            ctx.Charset = val;
                        }
                    }
                }
                else
                {
                    ctx.TransferEncoding = value;
                }

                break;
            }
        }

        /// <summary>
        /// Decodes from the current position to the end of the stream. "=" followed by tab, CR or
        /// LF is a soft line break. The noNewLine flag then drops tabs and CRs up to the next LF,
        /// which is dropped too and clears the flag.
        /// </summary>
        static byte[] decodeQP(Stream mime)
        {
            var rv = new MemoryStream();
            bool noNewLine = false;
            for (; ; )
            {
                var b = mime.ReadByte();
                switch (b)
                {
                    case -1: // eo file
                        rv.Position = 0;
                        return rv.ToArray();

                    default:
                        rv.WriteByte((byte)b);
                        continue;

                    case '\t':
                    case '\r':
                        if (!noNewLine)
                        {
                            rv.WriteByte((byte)b);
                        }
                        continue;
                    case '\n':
                        if (noNewLine)
                        {
                            noNewLine = false;
                        }
                        else
                        {
                            rv.WriteByte((byte)b);
                        }
                        continue;

                    case '=':
                        // Soft line break

                        noNewLine = false;
                        b = mime.ReadByte();
                        // Only uppercase A–F count as hex digits. A byte after '=' that is neither
                        // hex nor a line-break character is written without the '='.
                        if (!ishexDigit(b))
                        {
                            switch (b)
                            {
                                case '\t':
                                case '\r':
                                case '\n':
                                    noNewLine = true;
                                    continue;
                            }

                            if (b != -1)
                                rv.WriteByte((byte)b);

                            continue;
                        }

                        var b1 = mime.ReadByte();
                        // With a non-hex second byte, both bytes are written and the '=' is
                        // dropped. The second byte is skipped at end of stream.
                        if (!ishexDigit(b1))
                        {
                            rv.WriteByte((byte)b);
                            if (b1 == -1)
                                continue;

                            rv.WriteByte((byte)b1);
                            continue;
                        }

                        // For example, "=3D" gives hi 3 and lo 13, which is byte 0x3D.
                        rv.WriteByte(toHex(b, b1));

                        continue;
                }
            }
        }

        /// <summary>
        /// Maps '0'–'9' to 0–9 and 'A'–'F' to 10–15, then packs the two values as the high and low
        /// nibble.
        /// </summary>
        static byte toHex(int rb, int rb1)
        {
            var hi = (rb >= 'A') ? rb - 'A' + 10 : rb - '0';
            var lo = (rb1 >= 'A') ? rb1 - 'A' + 10 : rb1 - '0';

            return (byte)((hi << 4) | lo);
        }

        static bool ishexDigit(int rb)
        {
            return (rb >= '0' && rb <= '9') || (rb >= 'A' && rb <= 'F');
        }

    }
}
