/*
 * Read-only mail data handed to IMailComposeEvents: MIME headers as a stream, raw bytes, text and
 * flags for attachment kinds.
 */
using System.IO;

namespace Obrabex.Libraries.ProtectCore.TransferObjects
{
    public interface IMailDataTransfer
    {
        MemoryStream MimeHeaders { get; }
        byte[] SwitchAttachmentData { get; }
        string DemText { get; }
        bool HasAttachments { get; }
        bool HasSwitchTransferAttachmentData { get; }

        bool HasManifestAttachment { get; }
    }
}
