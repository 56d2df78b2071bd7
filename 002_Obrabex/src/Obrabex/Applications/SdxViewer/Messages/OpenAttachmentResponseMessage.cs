using Obrabex.ControlLibraries.PreviewPane.Events;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Applications.SdxViewer.Messages
{
    /// <summary>
    /// represents the backing information for all the attachments
    /// </summary>
    internal sealed class OpenAttachmentResponseMessage : MessageBase
    {
        /// <summary>
        /// Copy Attachment Info Response object
        /// </summary>
        public ICopyAttachmentInfoResponse CopyAttachmentInfoResponse { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="copyAttachmentInfoResponse">Copy Attachment Info Response object</param>
        public OpenAttachmentResponseMessage(ICopyAttachmentInfoResponse copyAttachmentInfoResponse)
        {
            // Carries the details of the copied attachment needed to open it.
            CopyAttachmentInfoResponse = copyAttachmentInfoResponse;
        }
    }
}
