/*
 * Maps a file extension, or a file name ending in one, to a MIME content type, using a fixed table
 * of common types and a fixed fallback for anything else.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    public static class TnefEncoding
    {
        public static string GetDefaultContentTypeForExtension(string fileExtension)
        {
            // Only the text after the last dot is used, and it is lower-cased, so "report.PDF",
            // ".pdf" and "pdf" all give "application/pdf". "data.tar.gz" gives "gz" and so the
            // fallback. A null argument throws here.
            int lastDot = fileExtension.LastIndexOf(".");
            if (lastDot > -1)
            {
                fileExtension = fileExtension.Substring(lastDot + 1);
            }

            // Returned unchanged for empty input, an unlisted extension, or a name ending in a
            // dot.
            string mimeType = "application/octet-string";
            switch (fileExtension.ToLower())
            {
                case "gif":
                    mimeType = "image/gif";
                    break;
                case "htm":
                case "html":
                    mimeType = "text/html";
                    break;

                case "jpg":
                case "jpeg":
                    mimeType = "image/jpeg";
                    break;

                case "pdf":
                    mimeType = "application/pdf";
                    break;

                case "png":
                    mimeType = "image/png";
                    break;

                case "rtf":
                    mimeType = "text/richtext";
                    break;

                case "tif":
                case "tiff":
                    mimeType = "image/tiff";
                    break;

                case "txt":
                    mimeType = "text/plain";
                    break;

                case "vcard":
                case "vcf":
                    mimeType = "text/vcard";
                    break;

                case "xml":
                    mimeType = "application/xml";
                    break;

                case "zip":
                    mimeType = "application/zip";
                    break;
            }

            return mimeType;
        }
    }
}
