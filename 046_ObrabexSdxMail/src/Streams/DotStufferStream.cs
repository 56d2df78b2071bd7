using System.IO;

namespace Obrabex.Sdx.Mail.Streams
{
    /// <summary>
    /// Write-only stream for SMTP DATA: a '.' at the start of a line is doubled (RFC 5321 4.5.2).
    /// </summary>
    internal class DotStufferStream : StreamWrapper
    {
        private bool _lineStart;

        /// <param name="lineStart">true when the first byte written starts a line</param>
        public DotStufferStream(Stream s, bool keepOpen, bool lineStart)
            : base(s, keepOpen)
        {
            _lineStart = lineStart;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;

        public override void Write(byte[] buffer, int offset, int count)
        {
            int start = offset, end = offset + count;
            for (int i = offset; i < end; i++)
            {
                if (_lineStart && buffer[i] == (byte)'.')
                {
                    // the dot is written twice: once with the run before it, once with the rest
                    BaseStream.Write(buffer, start, i - start + 1);
                    start = i;
                }
                _lineStart = buffer[i] == (byte)'\n';
            }
            BaseStream.Write(buffer, start, end - start);
        }
    }
}
