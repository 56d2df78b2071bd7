using System;
using System.IO;
using System.Text;
using Obrabex.Sdx.Mail.Headers;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Reads a MIME stream line by line: header blocks, boundary lines and part contents.
    /// </summary>
    internal class MimeReader : IDisposable
    {
        private static readonly Encoding s_utf8 = new UTF8Encoding(false, true);
        private static readonly Encoding s_latin1 = Encoding.GetEncoding("iso-8859-1");
        private readonly Stream _stream;
        private readonly bool _keepOpen;
        private readonly byte[] _buffer = new byte[8192];
        private int _pos, _len;
        private byte[] _pushedBack;

        public MimeReader(Stream stream, bool keepOpen)
        {
            _stream = stream;
            _keepOpen = keepOpen;
        }

        /// <summary>
        /// When set, a line in a header block that is not a header throws MimeParseException;
        /// otherwise that line starts the content.
        /// </summary>
        public bool ThrowParsingErrors { get; set; }

        /// <summary>
        /// Reads headers up to the blank line that ends them; folded lines are joined.
        /// </summary>
        public MimeHeaders ReadHeader()
        {
            var headers = new MimeHeaders();
            string current = null;
            byte[] line;
            while ((line = readRawLine()) != null)
            {
                string text = decodeHeader(line).TrimEnd('\r', '\n');
                if (text.Length == 0)
                    break;
                if (current != null && (text[0] == ' ' || text[0] == '\t'))
                {
                    current += text;
                    continue;
                }
                int colon = text.IndexOf(':');
                string name = colon > 0 ? text.Substring(0, colon).Trim() : string.Empty;
                if (name.Length == 0 || name.IndexOfAny(new[] { ' ', '\t' }) >= 0)
                {
                    if (ThrowParsingErrors)
                        throw new MimeParseException("Invalid header line: " + text);
                    _pushedBack = line;
                    break;
                }
                if (current != null)
                    headers.Add(MimeHeaderFactory.Parse(current));
                current = text;
            }
            if (current != null)
                headers.Add(MimeHeaderFactory.Parse(current));
            return headers;
        }

        /// <summary>
        /// The next line without its line end and trailing blanks, or null at the end of the stream.
        /// </summary>
        public string ReadLineForBoundary()
        {
            var line = readRawLine();
            return line == null ? null : s_latin1.GetString(line).TrimEnd('\r', '\n', ' ', '\t');
        }

        /// <summary>
        /// The content up to the next "--boundary" line (left to be read), or to the end of the
        /// stream when boundary is null. The line end before the boundary line belongs to it and is
        /// not part of the content.
        /// </summary>
        public Stream GetPartStream(string boundary)
        {
            var ms = new MemoryStream();
            string delimiter = boundary == null ? null : "--" + boundary;
            byte[] line, previous = null;
            while ((line = readRawLine()) != null)
            {
                if (delimiter != null && line.Length >= delimiter.Length && line[0] == '-')
                {
                    var text = s_latin1.GetString(line).TrimEnd('\r', '\n', ' ', '\t');
                    if (text == delimiter || text == delimiter + "--")
                    {
                        _pushedBack = line;
                        break;
                    }
                }
                if (previous != null)
                    ms.Write(previous, 0, previous.Length);
                previous = line;
            }
            if (previous != null)
            {
                int n = previous.Length;
                if (line != null && n > 0 && previous[n - 1] == '\n') n -= n > 1 && previous[n - 2] == '\r' ? 2 : 1;
                ms.Write(previous, 0, n);
            }
            ms.Position = 0;
            return ms;
        }

        private static string decodeHeader(byte[] line)
        {
            try
            {
                return s_utf8.GetString(line);
            }
            catch (DecoderFallbackException)
            {
                return s_latin1.GetString(line);
            }
        }

        private byte[] readRawLine()
        {
            if (_pushedBack != null)
            {
                var pushed = _pushedBack;
                _pushedBack = null;
                return pushed;
            }
            var ms = new MemoryStream();
            while (true)
            {
                if (_pos == _len)
                {
                    _len = _stream.Read(_buffer, 0, _buffer.Length);
                    _pos = 0;
                    if (_len <= 0)
                    {
                        _len = 0;
                        return ms.Length == 0 ? null : ms.ToArray();
                    }
                }
                int end = Array.IndexOf(_buffer, (byte)'\n', _pos, _len - _pos);
                int count = (end < 0 ? _len : end + 1) - _pos;
                ms.Write(_buffer, _pos, count);
                _pos += count;
                if (end >= 0)
                    return ms.ToArray();
            }
        }

        public void Dispose()
        {
            if (!_keepOpen)
                _stream.Dispose();
        }
    }
}
