/*
 * Keeps a PutMessageInformation record on an Outlook message as gzip-compressed UTF-8 JSON in one
 * binary MAPI property. Callers do a read-modify-write. RetrieveMapiJson decodes the stored record
 * or builds a fresh one, the caller changes a field, and StoreUpdateMapiData writes the whole
 * record back. A read failure yields a default record, and a write failure is only traced.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public static class JsonMapiMaker
    {
        public static PutMessageInformation RetrieveMapiJson(this Outlook.PropertyAccessor messageAccessor)
        {
            try
            {
                var json = FromGzip((byte[])messageAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x7D230102"));
                return RbpRequestFactory.Json.FromJson<PutMessageInformation>(json);
            }
            catch (Exception)
            {
                // Reached when the property is absent or is not valid gzip or JSON. The fresh
                // record carries only software info and the current UTC time.
                return new PutMessageInformation
                {
                    Software = SoftwareGen(),
                    Date = DateTime.UtcNow
                };
            }
        }

        public static void StoreUpdateMapiData(this Outlook.PropertyAccessor messageAccessor, PutMessageInformation data)
        {
            try
            {
                var json = ToGZip(RbpRequestFactory.Json.ToJson(data));
                messageAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x7D230102", json);
            }
            catch (Exception ex)
            {
                Trace.Write("Failed to update Mapi Data: " + ex.Message);
            }
        }

        private static byte[] ToGZip(string json)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream survives disposal of the GZipStream. That
                // disposal must finish before ToArray so the gzip trailer is flushed into the
                // stream.
                using (var zip = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    var buffer = Encoding.UTF8.GetBytes(json);
                    zip.Write(buffer, 0, buffer.Length);
                }

                return stream.ToArray();
            }
        }

        private static string FromGzip(byte[] binaryValue)
        {
            // Disposing the reader also disposes the GZipStream and the MemoryStream beneath it.
            using (var zipper = new StreamReader(new GZipStream(new MemoryStream(binaryValue, false), CompressionMode.Decompress), Encoding.UTF8))
            {
                return zipper.ReadToEnd();
            }
        }

        [ExcludeFromCodeCoverage]
        private static RbpSoftware SoftwareGen()
        {
            try
            {
                var ver = AuthServerProfile.ClientVersion;
                return new RbpSoftware
                {
                    Version = $"{ver.Major}.{ver.Minor:00}.{ver.Build}.{ver.Revision}",
                    Type = RbpSoftwareType.Outlook.ToString()
                };
            }
            catch (Exception)
            {
                return new RbpSoftware { Type = RbpSoftwareType.Outlook.ToString() };
            }
        }
    }
}
