/*
 * Fixed set of outcomes for opening or extracting an attachment, each a distinct instance with a
 * readable reason. The class defines no equality, so results compare by reference: a new instance
 * with the text "Success" does not equal Success.
 */
using Obrabex.Libraries.Packages.Interfaces;

namespace Obrabex.Libraries.Packages.Attachments
{
    public static class AttachmentOpenResultTypes
    {
        public static readonly AttachmentOpenResultType Success = AttachmentOpenResultType.Create("Success");
        public static readonly AttachmentOpenResultType UnknownError = AttachmentOpenResultType.Create("Unknown error");
        public static readonly AttachmentOpenResultType DocumentViewerPathNotFoundError = AttachmentOpenResultType.Create("DocumentViewer Path not Found");
        public static readonly AttachmentOpenResultType AttachmentNotFoundError = AttachmentOpenResultType.Create("Attachment not found");
        public static readonly AttachmentOpenResultType TemporaryDirectoryNotSetError = AttachmentOpenResultType.Create("Temporary directory not set");
        public static readonly AttachmentOpenResultType SecureDocumentUnableToExtract = AttachmentOpenResultType.Create("You are unable to extract this attachment due to the policies in place");
    }

    public class AttachmentOpenResultType : IResultType
    {
        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private AttachmentOpenResultType(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }

        /// <summary>
        /// Any text is accepted; ContainerReader passes exception messages here when extraction
        /// fails.
        /// </summary>
        public static AttachmentOpenResultType Create(string name)
        {
            return new AttachmentOpenResultType(name);
        }
    }
}
