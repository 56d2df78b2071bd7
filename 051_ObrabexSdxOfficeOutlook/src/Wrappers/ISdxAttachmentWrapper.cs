using System;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    /// <summary>
    /// Wraps one Outlook attachment. It is disposable because it holds a COM attachment that should
    /// be released.
    /// </summary>
    internal interface ISdxAttachmentWrapper : ISdxWrapper, IDisposable
    {
        string DisplayName { get; }

        string FileName { get; }

        bool Exists { get; }

        long Size { get; }

        bool ShowInUserInterface { get; }

        /// <summary>
        /// Position of the attachment within the item body, as given by the Outlook attachment.
        /// </summary>
        int Position { get; }

        /// <summary>
        /// Method to check if inline attachment
        /// </summary>
        /// <returns>true if inline attachment</returns>
        bool IsInlineAttachment();

        /// <summary>
        /// Method to check if it is a backing file
        /// </summary>
        /// <returns>true if backing file</returns>
        bool IsBackingFile();

        /// <summary>
        /// Method to check if it is a remote file
        /// </summary>
        /// <returns>true if remote file</returns>
        bool IsRemoteFile();

        /// <summary>
        /// Method to check if attachment is a special attachment
        /// </summary>
        /// <returns>true if special attachment</returns>
        bool IsSpecialAttachment();

        /// <summary>
        /// Save as file
        /// </summary>
        /// <param name="file">saveas filename</param>
        /// <param name="suppress">suppress attachment remove behaviour</param>
        void SaveAsFile(string file, bool suppress = false);

        /// <summary>
        /// Restore undoes Hide. Remove takes the attachment off the item.
        /// </summary>
        void Restore();

        void Hide();

        void Remove();

        /// <summary>
        /// Get the original location of the file this is a temp copy of
        /// </summary>
        string GetOriginalFileLocation();
    }
}
