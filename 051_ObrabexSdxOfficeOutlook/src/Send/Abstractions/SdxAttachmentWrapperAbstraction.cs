/*
 * Adapts an ISdxAttachmentWrapper to ISdxAttachmentWrapperAbstraction. The query members and
 * SaveAsFile each run through SafeExecutioner.Execute. IsDisposed, Cancel, Dispose and
 * CancellationToken call the wrapped attachment directly. MappedId is the one value held by this
 * class itself rather than read from the attachment.
 */
using System;
using System.Threading;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    sealed class SdxAttachmentWrapperAbstraction : ISdxAttachmentWrapperAbstraction
    {
        private readonly ISdxAttachmentWrapper _attachmentWrapper;

        private SdxAttachmentWrapperAbstraction(ISdxAttachmentWrapper attachmentWrapper)
        {
            _attachmentWrapper = attachmentWrapper;
        }

        public static SdxAttachmentWrapperAbstraction CreateForWrapper(
            ISdxAttachmentWrapper attachmentWrapper)
        {
            return new SdxAttachmentWrapperAbstraction(attachmentWrapper);
        }

        public bool IsInlineAttachment()
        {
            return SafeExecutioner.Execute(() => _attachmentWrapper.IsInlineAttachment());
        }

        public bool IsBackingFile()
        {
            return SafeExecutioner.Execute(() => _attachmentWrapper.IsBackingFile());
        }

        public bool IsRemoteFile()
        {
            return SafeExecutioner.Execute(() => _attachmentWrapper.IsRemoteFile());
        }

        public void SaveAsFile(string file)
        {
            // The file path is handed to Execute as an argument instead of being captured by the
            // lambda. The wrapped SaveAsFile is always called with false as its second argument.
            SafeExecutioner.Execute(f =>
            {
                _attachmentWrapper.SaveAsFile(f, false);
            }, file);
        }

        public string OriginalFileLocation()
        {
            return SafeExecutioner.Execute(() => _attachmentWrapper.GetOriginalFileLocation());
        }

        public string DisplayName => SafeExecutioner.Execute(() => _attachmentWrapper.DisplayName);
        public long Size => SafeExecutioner.Execute(() => _attachmentWrapper.Size);
        public Guid Id => SafeExecutioner.Execute(() => _attachmentWrapper.Id);
        /// <summary>
        /// Plain auto-property with no link to the wrapped attachment. It stays 0 until a caller
        /// sets it.
        /// </summary>
        public uint MappedId { get; set; }

        public bool IsDisposed()
        {
            return _attachmentWrapper.IsDisposed();
        }

        public void Cancel()
        {
            _attachmentWrapper.Cancel();
        }

        /// <summary>
        /// Disposing this abstraction also disposes the wrapped attachment.
        /// </summary>
        public void Dispose()
        {
            _attachmentWrapper.Dispose();
        }

        public CancellationToken CancellationToken => _attachmentWrapper.CancellationToken;
    }
}
