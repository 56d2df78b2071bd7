/*
 * Represents one leaf MIME part handled as an attachment, and works out its file name and whether
 * it should be shown inline. Parts come from parsed headers, where Content-Location is read, or
 * from Create for new content, which uses Base64 transfer encoding. Name tries the disposition
 * file name, then the content-type name, then Content-Location, and finally a random name that is
 * cached so repeated reads agree. TryIsInline weighs the disposition, the Content-ID, the media
 * type, the file extension and a hint that a containing multipart may set.
 */
using System;
using System.IO;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Streams;

namespace Obrabex.Sdx.Mail.Parts
{
    public class MimeAttachmentPart : MimePart
    {

        internal static MimeAttachmentPart Create(ContentTypeHeader contentType, ContentDispositionHeader disposition, Stream content)
        {
            // Both headers are assigned before the content stream is attached, and the content is
            // passed as a raw data stream.
            var part = new MimeAttachmentPart { ContentDisposition = disposition, ContentType = contentType };
            part.SetContent(content, isRawDataStream: true);
            part.TransferEncoding = ContentTransferEncoding.Base64;
            return part;
        }

        
        /// <summary>
        /// Only Create calls this constructor, so new attachments always get their headers through
        /// it.
        /// </summary>
        private MimeAttachmentPart()
        {

        }

        internal MimeAttachmentPart(MimeHeaders partHeader)
            : base(partHeader)
        {
            // A null header set is allowed; ContentLocation then stays unset and Name cannot fall
            // back to it.
            if (partHeader != null)
            {
                // A missing header, or one of another header type, gives null here and is ignored.
                var contentLocationHeader = partHeader["Content-Location"] as UnstructuredHeader;
                if (contentLocationHeader != null)
                {
                    this.ContentLocation = contentLocationHeader.Value;
                }
            }
        }

        /// <summary>
        /// Caches the generated random name so that every call to Name returns the same value. A
        /// null _inlineHint means no hint was given.
        /// </summary>
        private string _rndName;
        private bool? _inlineHint;

        /// <summary>
        /// A hint on the inline status of the attachment typically based on external conditions
        /// (non-related relation in case of mime, etc.)
        /// This hint is not used if
        ///  * Content-Disposition exists the value is used instead
        ///  * Not attached to MimeMessages
        /// </summary>
        /// <remarks>
        ///  * Content-Disposition exists the value is used instead
        ///  * Not attached to MimeMessages
        /// </remarks>
        public void SetInlineHint(bool inline)
        {
            _inlineHint = inline;
        }

        /// <summary>
        /// From preferably from Content-Disposition or Content-Type (name=)
        /// </summary>
        public string Name
        {
            get
            {
                string result = null;
                if (ContentDisposition != null)
                {
                    result =  ContentDisposition.FileName;
                }
                if (result == null)
                {
                    result = ContentType.Name;
                }
                if (result == null && this.ContentLocation != null)
                {
                    Uri uri;
                    // For a relative value, only a plain name is used: "report.pdf" is kept, but
                    // "dir/report.pdf" has a separator and is dropped.
                    if (Uri.TryCreate(ContentLocation, UriKind.Absolute, out uri))
                    {
                        result = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                    }
                    else if(ContentLocation.IndexOfAny(new[] { '/', '\\', ':' }) == -1)
                    {
                        // looks like relative path
                        result = ContentLocation;
                    }

                    if (result != null)
                    {
                        // If normalizing or extracting the file name throws, the found value is
                        // kept, and it is still trimmed below.
                        try
                        {
                            result = Path.GetFileName(Obrabex.Sdx.Mail.Internal.Utilities.NormalizeFilename(result.Trim('<', '>', '"')));
                        }
                        catch
                        { }

                    }
                    
                    // The random fallback is reached only when Content-Location exists but yields
                    // no name; without Content-Location, Name can return null.
                    if (result == null)
                    {
                        result = _rndName;
                    }

                    if (result == null)
                    {
                        result = _rndName = Path.GetRandomFileName();
                    }
                }

                if (result != null)
                {
                    // Strips quotes and angle brackets from whichever source won, so "\"a.txt\""
                    // becomes a.txt.
                    result = result.Trim('<', '>', '"');
                }

                return result;
            }     
        }

        /// <summary>
        /// Returns null when undecided. With a disposition, only inline plus a non-empty Content-ID
        /// counts as inline. Without a disposition, a Content-ID lets the media type or the
        /// extension decide, and otherwise the hint stands.
        /// </summary>
        public bool? TryIsInline()
        {
            bool? result = this._inlineHint;
            if (ContentDisposition != null)
            {
                // For example, an inline disposition with no Content-ID still yields false.
                if (ContentDisposition.Type == ContentDisposition.DispositionInline)
                {
                    result = !string.IsNullOrEmpty(ContentId);
                }
                else
                {
                    result =  false;
                }                
            }
            else if(ContentId != null)
            {

                /*
                 * An image content type or an image file extension means this part should be shown inline
                 */
                string normName = null;
                if(ContentType != null && ContentType.TopLevelType == TopLevelMediaType.Image)
                {
                    result = true;
                }
                else if ((normName = Name) != null && normName.Contains("."))
                {
                    // The result starts as false, and a match on any listed extension sets it to
                    // true: "LOGO.PNG" gives true, "notes.txt" gives false. A name without a dot
                    // leaves the hint in place.
                    result = false;
                    foreach (var img in new[] { ".gif", ".jpg", ".jpeg", ".png", ".tif", ".bmp" })
                    {
                        if (normName.EndsWith(img, StringComparison.OrdinalIgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;

        }
    }

}
