using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Tuple = System.Tuple;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.DocumentFormat
{
    /// <summary>
    /// Provides a simple means to manipulate non-critical ancillary chunks within a PNG file.
    /// </summary>
    internal static class PngMetadataHelper
    {
        /// <summary>
        /// The 8-byte PNG file signature. Input that does not start with it is not processed.
        /// </summary>
        static readonly byte[] s_pngheader = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Specifies the action to take while processing a PNG file chunk.
        /// </summary>
        public enum ChunkAction
        {
            /// <summary>Copy the specified chunk verbatim</summary>
            None = 0,

            /// <summary>Deletes the specified chunk</summary>
            Delete,

            /// <summary>Aborts the process, operation failed</summary>
            Abort
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked. Returns false if the stream
        /// ends before count bytes arrive.
        /// </summary>
        static bool readBytes(Stream str, byte[] buf, int offset, int count)
        {
            int br;

            while (count > 0 && (br = str.Read(buf, offset, count)) != 0)
            {
                count -= br;
                offset += br;
            }

            return count == 0;
        }

        static byte[] readChunkData(Stream str, int len)
        {
            // Rejects a negative length, which is how a length with the top bit set reads as a
            // signed int. On seekable streams it also rejects a length past the remaining bytes,
            // before anything is allocated.
            if (len < 0 || (str.CanSeek && len > str.Length - str.Position))
            {
                return null;
            }

            // Uses blocks of at most 81920 bytes, so a huge declared length on a non-seekable
            // stream only grows memory as data actually arrives.
            var block = new byte[Math.Min(len, 81920)];
            using (var ms = new MemoryStream(block.Length))
            {
                while (len > 0)
                {
                    int br = str.Read(block, 0, Math.Min(len, block.Length));
                    if (br == 0)
                    {
                        return null;
                    }
                    ms.Write(block, 0, br);
                    len -= br;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Attempts to read the raw data from the first instance of a PNG ancillary chunk.
        /// </summary>
        /// <param name="input">The input stream to read.</param>
        /// <param name="chunkType">The 4 character tag of the chunk to read.</param>
        public static byte[] FindFirst(Stream input, string chunkType)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Abort makes Process return false, so the result comes from ret. It is null if no
            // chunk matched or the file failed a check before the match.
            byte[] ret = null;
            Process(input, null, (name, data) =>
            {
                if (chunkType == name)
                {
                    ret = data;
                    return ChunkAction.Abort;
                }
                return ChunkAction.None;
            }, null);
            return ret;
        }

        /// <summary>
        /// Process the PNG, optionally deleting any matching chunk types and optionally adding a new chunk.
        /// If <paramref name="input"/> is not PNG image then no change is applied.
        /// </summary>
        /// <param name="input">The input stream to read.</param>
        /// <param name="output">The output stream to write.</param>
        /// <param name="chunkType">The 4 chcaracter tag of the chunk type to replace.</param>
        /// <param name="data">The new data to write to the chunk. Must not be <c>null</c>.</param>
        /// <returns><c>true</c> if a chunk was successfully replaced, otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="input"/> is <c>null</c>.</exception>
        public static bool ReplaceChunk(Stream input, Stream output, string chunkType, byte[] data)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Deletes every chunk of this type. If data is given, it writes one new chunk after
            // IHDR. Returns true only if the whole file was read through IEND.
            return Process(input, output,
                           (name, dt) => name == chunkType ? ChunkAction.Delete : ChunkAction.None,
                           data == null ? null : Tuple.Create(chunkType, data));
        }

        /// <summary>
        /// Process the PNG optionally deleting any matching chunk types and optionally adding a new chunk.
        /// If <paramref name="input"/> is a not PNG image then no change is applied.
        /// </summary>
        /// <param name="input">The input stream to read.</param>
        /// <param name="output">The output stream to write.</param>
        /// <param name="callback">The function to be invoked for each chunk, can be <c>null</c>.</param>
        /// <param name="addNew">New data to optionally add after the header chunk, can be <c>null</c>.</param>
        /// <returns><c>true</c> if the input was a PNG image, otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="input"/> is <c>null</c>.</exception>
        public static bool Process(
            Stream input,
            Stream output,
            Func<string, byte[], ChunkAction> callback,
            Tuple<string, byte[]> addNew)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Bytes 0-7 hold the chunk length and type, and bytes 8-11 hold the CRC. This lets
            // both be written back from buf unchanged.
            byte[] buf = new byte[32];
            if (!readBytes(input, buf, 0, 8) || !buf.Take(8).SequenceEqual(s_pngheader))
            {
                return false;
            }

            // Output is written while input is read. On a false return, output may already hold a
            // partial PNG.
            if (output != null)
            {
                output.Write(buf, 0, 8);
            }

            string type;
            do
            {
                if (!readBytes(input, buf, 0 /* offset */, 8 /* length */))
                {
                    return false;
                }

                // PNG stores lengths and CRCs big-endian.
                int len = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 0));
                type = Encoding.ASCII.GetString(buf, 4, 4);
                byte[] data = readChunkData(input, len);
                if (data == null ||
                    !readBytes(input, buf, 8 /* offset */, 4 /* length */))
                {
                    return false;
                }

                int readCrc = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buf, 8));
                // The CRC covers the type and the data but not the length. The CRC of the 4 type
                // bytes seeds the CRC over the data.
                uint calcCrc = Checksums.Crc32(data, Checksums.Crc32(buf, 4, 4, 0));
                // The stored CRC was read as a signed int, so the computed value is cast to match.
                if (readCrc != (int)calcCrc)
                {
                    return false;
                }

                if (callback != null)
                {
                    switch (callback(type, data))
                    {
                        case ChunkAction.None:
                            break;
                        case ChunkAction.Delete:
                            // In a do-while, continue jumps to the loop condition. The chunk is
                            // skipped without being written, and deleting IEND still ends the
                            // loop.
                            continue;
                        case ChunkAction.Abort:
                            // Stops reading at once and returns false, even if the rest of the
                            // file is valid.
                            return false;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                if (output != null)
                {
                    output.Write(buf, 0, 8);
                    output.Write(data, 0, data.Length);
                    output.Write(buf, 8, 4);
                }

                // The new chunk goes straight after IHDR. If a callback deletes IHDR, no chunk is
                // added.
                if (type == "IHDR" && addNew != null && output != null)
                {
                    var newtype = Encoding.ASCII.GetBytes(addNew.Item1);
                    // A chunk type must be exactly 4 ASCII bytes. This is checked only here, after
                    // earlier chunks are already written.
                    if (newtype.Length != 4)
                    {
                        throw new ArgumentOutOfRangeException(nameof(addNew), "Chunk type must be 4 characters long");
                    }

                    // HostToNetworkOrder swaps the length to big-endian, then GetBytes writes it
                    // out byte for byte.
                    output.Write(BitConverter.GetBytes((uint)IPAddress.HostToNetworkOrder(addNew.Item2.Length)), 0, 4);
                    output.Write(newtype, 0, 4);
                    output.Write(addNew.Item2, 0, addNew.Item2.Length);
                    // Same scheme as the read check: the CRC of the type bytes seeds the CRC of
                    // the data.
                    int newcrc = IPAddress.HostToNetworkOrder((int)Checksums.Crc32(
                                                                       addNew.Item2,
                                                                       0,
                                                                       addNew.Item2.Length,
                                                                       Checksums.Crc32(newtype, 0, 4, 0)));
                    output.Write(BitConverter.GetBytes(newcrc), 0, 4);
                }
            } while (type != "IEND");
            return true;
        }
    }
}
