/*
 * Builds an IMailDataTransfer snapshot from an item wrapper: it scans the attachments to set flags
 * and read the switch data, writes the underlying item as MIME into a fresh stream, and copies the
 * HTML body.
 */
using Obrabex.Libraries.ProtectCore.TransferObjects;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System.IO;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal class MailDataTransferer
    {
        public static IMailDataTransfer MailDataTransfer(ISdxItemWrapperAbstraction wrapper)
        {
            var result = new MailDataTransfer();
            if (wrapper.AttachmentsViewModel.Attachments.Any())
            {
                result.HasAttachments = true;
            }

            // Only the first attachment whose name ends in .switch, compared without regard to
            // case, is read; any later ones are ignored.
            var switchAttachment = wrapper.AttachmentsViewModel.Attachments
                .FirstOrDefault(x => x.FileName.EndsWith(".switch",
                    System.StringComparison.OrdinalIgnoreCase));
            if (switchAttachment != null)
            {
                result.SwitchAttachmentData = switchAttachment.SaveAsBytes();
                result.HasSwitchTransferAttachmentData = true;
            }
            
            // An .html attachment only sets the manifest flag; its content is not copied.
            var manifestAttachment = wrapper.AttachmentsViewModel.Attachments
                .FirstOrDefault(x => x.FileName.EndsWith(".html",
                    System.StringComparison.OrdinalIgnoreCase));
            if (manifestAttachment != null)
            {
                result.HasManifestAttachment = true;
            }

            var memoryStream = new MemoryStream();
            MapiToMimeStm.Write(wrapper.UnderlyingWrapper, memoryStream);
            // Rewinding after the write lets the consumer read the MIME from the start instead of
            // getting an empty read at the end of the stream.
            memoryStream.Position = 0;

            result.MimeHeaders = memoryStream;
            result.DemText = wrapper.HtmlBody;
            return result;
        }
    }
}
