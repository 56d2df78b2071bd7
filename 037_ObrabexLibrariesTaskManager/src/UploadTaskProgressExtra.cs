/*
 * Upload progress details with a binary form. ToBinary writes the fields and Parse reads them back
 * in the same order, so the two must change together.
 */
using System;
using System.IO;
using System.Text;

namespace Obrabex.Libraries.TaskManager
{
    public sealed class UploadTaskProgressExtra
    {
        public static UploadTaskProgressExtra Parse(byte[] data)
        {
            using (var memoryStream = new MemoryStream(data))
            using (var reader = new BinaryReader(memoryStream))
            {
                // Layout: a 32-bit byte count, then that many UTF-8 URL bytes, the state as a
                // 32-bit int, Total and Done as 64-bit ints, and Remaining as a double of
                // milliseconds. For a 2-byte URL that is 4+2+4+8+8+8 = 34 bytes.
                var length = reader.ReadInt32();
                var url = Encoding.UTF8.GetString(reader.ReadBytes(length));

                var state = (UploadTaskState) reader.ReadInt32();
                var total = reader.ReadInt64();
                var done = reader.ReadInt64();
                var remaining = reader.ReadDouble();

                var uploadProgress = new UploadTaskProgressExtra(url, state)
                {
                    Total = total,
                    Done = done,
                    Remaining = TimeSpan.FromMilliseconds(remaining)
                };

                return uploadProgress;
            }
        }

        public UploadTaskProgressExtra(string url, UploadTaskState state)
        {
            UploadUrl = url;
            UploadState = state;
        }

        public byte[] ToBinary()
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    var urlBuffer = Encoding.UTF8.GetBytes(UploadUrl);

                    writer.Write(urlBuffer.Length);
                    writer.Write(urlBuffer);
                    writer.Write((int) UploadState);
                    writer.Write(Total);
                    writer.Write(Done);
                    // Stored as fractional milliseconds, which Parse turns back into a TimeSpan.
                    writer.Write(Remaining.TotalMilliseconds);

                    return memoryStream.ToArray();
                }
            }
        }

        public string UploadUrl { get; }
        public UploadTaskState UploadState { get; }
        public long Done { get; set; }
        public long Total { get; set; }
        public TimeSpan Remaining { get; set; }
    }
}
