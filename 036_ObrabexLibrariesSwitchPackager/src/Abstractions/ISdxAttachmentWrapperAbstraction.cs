/*
 * Declares the members an attachment wrapper exposes: an identity, a display name and size, a
 * settable mapped number, disposal and cancellation, three kind checks and saving to a file.
 */
using System;
using System.Threading;

namespace Obrabex.Libraries.SwitchPackager.Abstractions
{
    public interface ISdxAttachmentWrapperAbstraction
    {
        string DisplayName { get; }
        long Size { get; }

        Guid Id { get; }
        uint MappedId { get; set; }
        bool IsDisposed();
        void Cancel();
        void Dispose();

        bool IsInlineAttachment();
        bool IsBackingFile();
        bool IsRemoteFile();
        CancellationToken CancellationToken { get; }
        void SaveAsFile(string file);
        string OriginalFileLocation();
    }
}
