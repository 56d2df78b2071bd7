/*
 * Immutable event argument types. Reply and forward arguments share an entry id, message text and
 * inline attachments; reply adds whether to answer all, and forward adds file attachments. Decrypt
 * arguments carry a container reader and a temporary folder.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    /// <summary>
    /// Groups a file, a name and a content id; being a readonly struct, its values are fixed at
    /// construction.
    /// </summary>
    public readonly struct InlineAttachment
    {
        public string File { get; }
        public string Name { get; }
        public string ContentId { get; }

        public InlineAttachment(string file, string name, string contentId)
        {
            File = file;
            Name = name;
            ContentId = contentId;
        }
    }

    internal abstract class BaseReplyForwardEventargs : EventArgs
    {
        public string EntryId { get; }
        public string Message { get; }
        /// <summary>
        /// Arrays are stored by reference, not copied, so later changes to the caller's array show
        /// through.
        /// </summary>
        public InlineAttachment[] InlineAttachments { get; }

        protected BaseReplyForwardEventargs(string entryId, string message, InlineAttachment[] inlineAttachments)
        {
            EntryId = entryId;
            Message = message;
            InlineAttachments = inlineAttachments;
        }
    }

    internal sealed class OnReplyEventArgs : BaseReplyForwardEventargs
    {
        public bool All { get; }

        public OnReplyEventArgs(string entryId, string message, bool all, InlineAttachment[] inlineAttachments)
            : base(entryId, message, inlineAttachments)
        {
            All = all;
        }
    }

    internal sealed class OnForwardEventArgs : BaseReplyForwardEventargs
    {
        public string[] Attachments { get; }

        public OnForwardEventArgs(string entryId, string message, InlineAttachment[] inlineAttachments, string[] attachments)
            : base(entryId, message, inlineAttachments)
        {
            Attachments = attachments;
        }
    }

    internal sealed class OnDecryptEventArgs : EventArgs
    {
        public string TemporaryPath { get; }
        /// <summary>
        /// The reader is kept exactly as passed in; these arguments never dispose it.
        /// </summary>
        public Sdx.PackageProcessor.ContainerReader ContainerReader { get; }

        public OnDecryptEventArgs(Sdx.PackageProcessor.ContainerReader reader, string temporaryPath)
        {
            ContainerReader = reader;
            TemporaryPath = temporaryPath;
        }
    }
}
