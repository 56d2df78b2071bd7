namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.ContextPart
{
    using System;

    /// <summary>
    /// Attachment info
    /// </summary>
    internal sealed class AttachmentInfo
    {
        /// <summary>
        /// Attachment size
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// Attachment unique id
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Returns the name of the attachment
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Returns if the attachment is an inline attachment
        /// </summary>
        public bool IsInlineAttachment { get; }

        /// <summary>
        /// Returns if the attachment is a backing file
        /// </summary>
        public bool IsBackingFile { get; }

        /// <summary>
        /// Returns if the attachment is a remote file
        /// </summary>
        public bool IsRemoteFile { get; }

        /// <summary>
        /// Gets the original file location
        /// </summary>
        public string OriginalFileLocation { get; }
    }
}
