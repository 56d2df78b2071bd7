/*
 * Describes one file for OutlookMailProvider to attach. Filename is fixed at construction, and a
 * non-empty ContentId also causes MimeType to be written.
 */
namespace Obrabex.Applications.SdxViewer.Services
{
    internal sealed class AttachmentInfo
    {
        public AttachmentInfo(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; private set; }
        public string DisplayName { get; set; }
        public string ContentId { get; set; }
        public string MimeType { get; set; }
    }
}
