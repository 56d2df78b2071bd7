/*
 * Rewrites a MIME message file in place. It keeps only the MIME-Version and Content-* headers,
 * plus To and CC when IncludeRecipientHeaders is set, together with their folded continuation
 * lines, and then copies the body unchanged. Prepare streams the source into a sibling .tmp file
 * through WriteHeaders and then WriteContent, copies that file over the source and deletes it.
 */
using System.IO;
using System.Text;

namespace Obrabex.SystemTray.Com
{
    class MessageBodyCleanup
    {
        private static byte[] LINE_END = new byte[] { 0x0D, 0x0A };

        public bool IncludeRecipientHeaders { get; set; }

        public void Prepare(string sourceFile)
        {
            string tempName = sourceFile + ".tmp";

            using (var src = File.OpenRead(sourceFile))
            using (var tmp = File.Create(tempName))
            {
                WriteHeaders(src, tmp);
                WriteContent(src, tmp);
            }

            // The using block has already closed both streams, so the source file is not held open
            // when it is overwritten.
            File.Copy(tempName, sourceFile, true);
            File.Delete(tempName);
        }

        private void WriteHeaders(Stream inStream, Stream outStream)
        {
            var startPosition = inStream.Position;
            bool includingFolded = false;

            while (inStream.Position < inStream.Length)
            {
                SeekToLineEnd(inStream);
                // Length includes the trailing CRLF, so "To: a\r\n" gives 7 and a 2-byte line is
                // the blank line that ends the headers. Breaking there leaves the stream just past
                // that blank line, where WriteContent starts copying.
                long length = inStream.Position - startPosition;
                if (length == 2)
                {
                    outStream.Write(LINE_END, 0, LINE_END.Length);
                    break;
                }

                var header = ReadRange(inStream, startPosition, length);
                // A line starting with a tab or space continues the previous header. It is kept
                // only while the header it belongs to was kept.
                if (includingFolded && (header[0] == 0x09 || header[0] == 0x20))
                {
                    outStream.Write(header, 0, header.Length);
                }
                else if (IsHeaderIncluded(GetMimeHeaderName(header)))
                {
                    outStream.Write(header, 0, header.Length);
                    includingFolded = true;
                }
                else
                    includingFolded = false;

                startPosition = inStream.Position;
            }
        }

        private void WriteContent(Stream inStream, Stream outStream)
        {
            var contents = new byte[4096];
            int size = 0;
            while ((size = inStream.Read(contents, 0, contents.Length)) != 0)
            {
                outStream.Write(contents, 0, size);
            }
        }

        private bool IsHeaderIncluded(string header)
        {
            // Header names are matched by case-insensitive prefix. A line without a colon yields
            // an empty name, which matches none of these.
            if (header.StartsWith("MIME-Version", System.StringComparison.OrdinalIgnoreCase) ||
                header.StartsWith("Content-Type", System.StringComparison.OrdinalIgnoreCase) ||
                header.StartsWith("Content-Transfer-Encoding", System.StringComparison.OrdinalIgnoreCase) ||
                header.StartsWith("Content-Language", System.StringComparison.OrdinalIgnoreCase))
                return true;

            if (IncludeRecipientHeaders)
            {
                if (header.StartsWith("To", System.StringComparison.OrdinalIgnoreCase) ||
                    header.StartsWith("CC", System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private string GetMimeHeaderName(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; ++i)
            {
                if (buffer[i] == ':')
                    return Encoding.ASCII.GetString(buffer, 0, i);
            }

            return string.Empty;
        }

        private void SeekToLineEnd(Stream stream)
        {
            byte[] buffer = new byte[LINE_END.Length];
            while (stream.Read(buffer, 0, buffer.Length) == 2)
            {
                if (LINE_END[0] == buffer[0] && LINE_END[1] == buffer[1])
                    break;
                // On a mismatch the stream steps back one byte, so that a CR read in the second
                // position can pair with the following byte. At the end of the stream fewer than 2
                // bytes are read and the loop stops.
                stream.Seek(-1, SeekOrigin.Current);
            }
        }

        private byte[] ReadRange(Stream stream, long start, long length)
        {
            // Seeking back to the line start and reading the whole line leaves the position at the
            // line end again, which is where the next line begins.
            stream.Seek(start, SeekOrigin.Begin);
            byte[] buffer = new byte[length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
