/*
 * MvvmLight request and response messages for saving a single attachment, all attachments or an
 * advanced package, plus a failure message that holds an IResultType. Each payload is stored by
 * reference as passed, is never enumerated here and is exposed read-only.
 */
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.ControlLibraries.PreviewPane.Events;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;

namespace Obrabex.Applications.SdxViewer.Messages
{
    /// <summary>
    /// Request carrying the attachment list for an advanced-package save; the response below
    /// returns an IAttachmentInfoResponse sequence.
    /// </summary>
    internal sealed class SaveAdvancedPackageRequestMessage : MessageBase
    {
        public IEnumerable<IAttachmentInfo> FileList { get; }

        public SaveAdvancedPackageRequestMessage(IEnumerable<IAttachmentInfo> fileList)
        {
            FileList = fileList;
        }
    }

    internal sealed class SaveAdvancedPackageResponseMessage : MessageBase
    {
        public IEnumerable<IAttachmentInfoResponse> AttachmentInfoResponses { get; }

        public SaveAdvancedPackageResponseMessage(IEnumerable<IAttachmentInfoResponse> attachmentInfoResponses)
        {
            AttachmentInfoResponses = attachmentInfoResponses;
        }
    }

    /// <summary>
    /// Request to save every attachment in the list; SaveAllAttachmentResponseMessage returns the
    /// response sequence under the same property name.
    /// </summary>
    internal sealed class SaveAllAttachmentRequestMessage : MessageBase
    {
        public IEnumerable<IAttachmentInfo> AttachmentInfoList { get; }

        public SaveAllAttachmentRequestMessage(IEnumerable<IAttachmentInfo> attachmentInfoList)
        {
            AttachmentInfoList = attachmentInfoList;
        }
    }

    internal sealed class SaveAllAttachmentResponseMessage : MessageBase
    {
        public IEnumerable<IAttachmentInfoResponse> AttachmentInfoList { get; }

        public SaveAllAttachmentResponseMessage(IEnumerable<IAttachmentInfoResponse> attachmentInfoList)
        {
            AttachmentInfoList = attachmentInfoList;
        }
    }

    /// <summary>
    /// Failure message for saves, shaped like OpenAttachmentFailedMessage.
    /// </summary>
    internal sealed class SaveAttachmentFailedMessage : MessageBase
    {
        /// <summary>
        /// What happened
        /// </summary>
        public IResultType Result { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="result">result</param>
        public SaveAttachmentFailedMessage(IResultType result)
        {
            Result = result;
        }
    }

    internal sealed class SaveAttachmentRequestMessage : MessageBase
    {
        public IAttachmentInfo AttachmentInfo { get; }

        public SaveAttachmentRequestMessage(IAttachmentInfo attachmentInfo)
        {
            AttachmentInfo = attachmentInfo;
        }
    }

    internal sealed class SaveAttachmentResponseMessage : MessageBase
    {
        public IAttachmentInfoResponse AttachmentInfoResponse { get; }

        /// <summary>
        /// The constructor accepts only the concrete AttachmentInfoResponse but exposes it as the
        /// interface, so a caller holding only an IAttachmentInfoResponse needs the concrete type
        /// to build this message.
        /// </summary>
        public SaveAttachmentResponseMessage(AttachmentInfoResponse attachmentInfoResponse)
        {
            AttachmentInfoResponse = attachmentInfoResponse;
        }
	}
}
