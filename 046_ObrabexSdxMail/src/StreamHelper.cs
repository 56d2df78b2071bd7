using System.IO;

namespace Obrabex.Sdx.Mail
{
    /// <summary>
    /// Helper wrapper methods around basic stream operations
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// Read entirety of the stream's contents into as a byte array, with a limited max length
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="limit">The maximum read byte length</param>
        /// <returns>The stream content as a byte array</returns>
        /// <exception cref="System.IO.IOException">When the stream exceeds the length limit</exception>
        public static byte[] ReadAllBytes(Stream stream, long limit)
        {
            // The limit is enforced during the copy, so an oversized stream throws before ToArray
            // builds a second full-size copy.
            return ReadAllBytesAsMemoryStream(stream, limit).ToArray();
        }

        /// <summary>
        /// Read entirety of the stream's contents into as a byte array
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <returns>The stream content as a byte array</returns>
        public static byte[] ReadAllBytes(Stream stream)
        {
            // long.MaxValue effectively removes the limit, because the running remainder in Copy
            // can never drop below zero.
            return ReadAllBytes(stream, long.MaxValue);
        }

        /// <summary>
        /// Read entirety of the stream's contents into a MemoryStream
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <returns>A MemoryStream of the stream content</returns>
        public static MemoryStream ReadAllBytesAsMemoryStream(Stream stream)
        {
            return ReadAllBytesAsMemoryStream(stream, long.MaxValue);
        }

        /// <summary>
        /// Read entirety of the stream's contents into a MemoryStream, with a limited max length
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="limit">The maximum read byte length</param>
        /// <returns>A MemoryStream of the stream content</returns>
        /// <exception cref="System.IO.IOException">When the stream exceeds the length limit</exception>
        public static MemoryStream ReadAllBytesAsMemoryStream(Stream stream, long limit)
        {
            MemoryStream ms = null;
            if (stream.CanSeek)
            {
                // Length and Position are read only on seekable streams, since non-seekable
                // streams may throw for these properties.
                long length = stream.Length;
                long pos = stream.Position;

                // Presizes only when bytes remain and the count fits in an int. For example,
                // length 1000 at position 200 gives a capacity of 800. Otherwise the MemoryStream
                // grows on demand.
                if (length > pos && length - pos < int.MaxValue)
                {
                    ms = new MemoryStream((int)(length - pos));
                }
            }

            if (ms == null)
            {
                ms = new MemoryStream();
            }

            // Copy throws IOException once more than limit bytes have been written, leaving the
            // partly filled MemoryStream unreturned.
            StreamHelper.Copy(stream, ms, 65536, limit); //64k
            // Rewinds so the caller reads from the start rather than from the end left by the
            // copy.
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Read the stream into another stream using a chunk size of 64kb
        /// </summary>
        /// <param name="input">The input stream</param>
        /// <param name="output">The output stream</param>
        /// <returns>The number of bytes read</returns>
        public static long Copy(Stream input, Stream output)
        {
            return Copy(input, output, bufferSize: 65536);
        }

        /// <summary>
        /// Read the stream into another using the provided chunk size
        /// </summary>
        /// <param name="input">The input stream</param>
        /// <param name="output">The output stream</param>
        /// <param name="bufferSize">The buffer (chunk) size</param>
        /// <returns>The number of bytes read</returns>
        public static long Copy(Stream input, Stream output, int bufferSize)
        {
            return Copy(input, output, bufferSize, long.MaxValue);
        }

        /// <summary>
        /// Read the stream into another using the provided chunk size, throws IOException if the copy exceeds the length limit
        /// </summary>
        /// <param name="input">The input stream</param>
        /// <param name="output">The output stream</param>
        /// <param name="bufferSize">The buffer (chunk) size</param>
        /// <returns>The number of bytes read</returns>
        /// <exception cref="System.IO.IOException">When the stream exceeds the length limit</exception>
        public static long Copy(this Stream input, Stream output, int bufferSize, long limit)
        {
            if (input == null) throw new System.ArgumentNullException(nameof(input));
            if (output == null) throw new System.ArgumentNullException(nameof(output));
            // A zero-length buffer would make Read return 0 at once and end the copy silently, so
            // sizes below one are rejected.
            if (bufferSize <= 0) throw new System.ArgumentOutOfRangeException(nameof(bufferSize));

            byte[] buffer = new byte[bufferSize];

            int read = 0;
            long total = 0;

            // Loops until Read returns 0. A single Read may return fewer bytes than requested
            // before the end of the stream.
            while ((read = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                output.Write(buffer, 0, read);
                // The chunk is written before the limit check, so up to one buffer beyond the
                // limit may reach output before the exception. For example, with a limit of 100
                // and a 64k buffer, a 200-byte stream writes all 200 bytes and then throws.
                limit -= read;
                total += read;
                // A stream exactly at the limit leaves the remainder at 0 and succeeds. Only a
                // negative remainder fails.
                if (limit < 0) throw new System.IO.IOException("File is too long");
            }

            return total;
        }

        /// <summary>
        /// Reads the stream into a byte array of the provided length
        /// </summary>
        /// <param name="stream">The input stream</param>
        /// <param name="count">The required byte array length</param>
        /// <param name="exactCount">Should an exact number of bytes be read</param>
        /// <returns>The byte array of stream data</returns>
        public static byte[] ReadBytes(Stream stream, int count, bool exactCount)
        {
            MemoryStream ms = new MemoryStream();
            int read;
            byte[] buffer = new byte[65536];
            // The request size shrinks with count, so no more than count bytes are consumed from
            // the stream. The loop also stops once count reaches 0, because Read with zero length
            // returns 0.
            while ((read = stream.Read(buffer, 0, System.Math.Min(count, buffer.Length))) != 0)
            {
                ms.Write(buffer, 0, read);
                count -= read;
            }

            // Without exactCount, a short stream returns whatever was read. With it, any shortfall
            // raises EndOfStreamException.
            if (exactCount && count != 0)
            {
                throw new EndOfStreamException();
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Writes a string to a stream using ascii encoding
        /// </summary>
        /// <param name="stream">The output stream</param>
        /// <param name="text">The text to write</param>
        public static void WriteAscii(Stream stream, string text)
        {
            // Null and empty text write nothing, so WriteAsciiLine with null still emits only the
            // line break.
            if (!string.IsNullOrEmpty(text))
            {
                byte[] data = EncodingFactory.ASCII.GetBytes(text);
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Writes a string to a stream using ascii encoding, following it with an ascii newline
        /// </summary>
        /// <param name="stream">The output stream</param>
        /// <param name="text">The text to write</param>
        public static void WriteAsciiLine(Stream stream, string text)
        {
            WriteAscii(stream, text);
            WriteAsciiLine(stream);
        }

        /// <summary>
        /// Writes an ascii newline sequence to a stream
        /// </summary>
        /// <param name="stream">The output stream</param>
        public static void WriteAsciiLine(Stream stream)
        {
            // CR then LF is written explicitly, rather than Environment.NewLine, so the line
            // ending does not depend on the platform.
            stream.WriteByte((byte)'\r');
            stream.WriteByte((byte)'\n');
        }
    }
}
