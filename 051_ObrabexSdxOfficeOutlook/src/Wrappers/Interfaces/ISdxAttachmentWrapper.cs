using Obrabex.Sdx.Office.Outlook.SecureMail;
using System;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    /// <summary>
    /// Position is the slot of the attachment within its mail item.
    /// </summary>
    internal interface ISdxAttachmentWrapper : ISdxWrapper
    {
        string DisplayName { get; }

        string FileName { get; }

        bool Exists { get; }

        long Size { get; }

        bool ShowInUserInterface { get; }

        bool ShowInConfirmSendDialog { get; }

        bool Hidden { get; }

        int Position { get; }

        bool IsInlineAttachment();

        /// <summary>
        /// True when the attachment passes the checks needed before the item is sent.
        /// </summary>
        bool IsSafeForSending();

        bool IsSwitchAttachment();

        bool IsBackingFile();

        bool IsRemoteFile();

        bool IsSpecialAttachment();

        /// <summary>
        /// When suppress is true, the wrapper's own events are suppressed during the save.
        /// </summary>
        void SaveAsFile(string file, bool suppress = false);

        byte[] SaveAsBytes();

        /// <summary>
        /// Restore undoes Hide, so a hidden attachment can be shown again.
        /// </summary>
        void Restore();

        void Hide();

        /// <summary>
        /// Deletes the attachment
        /// </summary>
        void Remove();

        /// <summary>
        /// Gets the SDX matching id for the attachment.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Path the attachment was first added from, when it is known.
        /// </summary>
        string GetOriginalFileLocation();

        string GetMapiProperty(string mapiTag);

        /// <summary>
        /// Operations on a disposed wrapper act on released COM objects, so callers check this
        /// first.
        /// </summary>
        bool IsDisposed();

        /// <summary>
        /// Cancels the attachment after processing (e.g. when stopping the message)
        /// </summary>
        void Cancel();

        /// <summary>
        /// The cancellation token associated with the current attachment.
        /// </summary>
        CancellationToken CancellationToken { get; }
    }
}
