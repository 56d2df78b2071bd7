/*
 * Plain property bag implementing IMailDataTransfer; MailDataTransferer fills it with attachment
 * flags, the switch attachment bytes, a MIME stream and the HTML body, and its defaults are empty
 * values rather than null.
 */
using Obrabex.Libraries.ProtectCore.TransferObjects;
using System;
using System.IO;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal class MailDataTransfer : IMailDataTransfer
    {
        public bool HasAttachments { get; set; }
        public MemoryStream MimeHeaders { get; set; } = new MemoryStream();
        public bool HasSwitchTransferAttachmentData { get; set; }
        public bool HasManifestAttachment { get; set; }

        public byte[] SwitchAttachmentData { get; set; } = Array.Empty<byte>();
        public string DemText { get; set; } = string.Empty;
    }
}
