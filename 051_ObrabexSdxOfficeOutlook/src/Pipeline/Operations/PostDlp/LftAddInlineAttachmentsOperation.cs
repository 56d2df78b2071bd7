/*
 * Rebuilds the mail body as a MIME message that carries the item's inline attachments, and stores
 * it base64-encoded on the OutlookLargeFileTask. This happens when the local machine switch names
 * an LFT storage location, or when the upload configuration does not encrypt the complete message.
 * Each inline attachment is saved into the upload temp directory, reopened from there as a MIME
 * part tagged with its content ID, and joined with an HTML or plain-text view of the body. A
 * ServerUploadContext and an OutlookLargeFileTask must already be in the context.
 */
using System.IO;
using System.Linq;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class LftAddInlineAttachmentsOperation : PipelineOperation
    {
        private readonly IEsiRegistry _registry;
        public LftAddInlineAttachmentsOperation(IEsiRegistry registry)
        {
            _registry = registry;
        }

        public override string Name => "LftAddInlineAttachmentsOperation";

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);

            var serverUploadConext = pipelineContext.Resolve<ServerUploadContext>();
            var task = pipelineContext.Resolve<OutlookLargeFileTask>();

            // When both conditions are false, nothing is built and the task's
            // LftStorageMessageBody keeps its previous value.
            if (!string.IsNullOrEmpty(_registry.LocalMachineSwitch().LftStorage) ||
                !serverUploadConext.Configuration.EncryptCompleteMessage)
            {
                var builder = new MimeContentBuilder();

                // Items that are not a MailItem return here without setting a body.
                if (!(wrapper.UnderlyingWrapper.Item is MailItem item))
                {
                    return;
                }

                // ToArray takes a snapshot of the filtered inline attachments before the loop
                // starts releasing each COM object.
                foreach (var attachment in item.Attachments.Cast<Attachment>().Where(x => x.IsInlineAttachment())
                    .ToArray())
                {
                    // The name comes from Outlook, so it is reduced and checked by TempFilePath
                    // before anything is written to disk.
                    var path = TempFilePath(serverUploadConext.TempPath, attachment.FileName);
                    attachment.SaveAsFile(path);
                    // The content ID is copied onto the MIME part so that cid: references in the
                    // HTML view still resolve to the attachment.
                    var cid = attachment.PropertyAccessor.GetProperty(
                        MapiPropertyTags.PR_ATTACH_CONTENT_ID).ToString();

                    var mimeAttachment = CreateMimeAttachment(attachment.FileName, cid, path);
                    builder.InlineAttachments.Add(mimeAttachment);

                    attachment.ReleaseComObject();
                }

                // An HTML item gets an HTML view. Every other body format, including RTF, gets a
                // plain-text view of wrapper.Body.
                builder.Views.Add(wrapper.UnderlyingWrapper.BodyFormat ==
                                  OlBodyFormat.olFormatHTML
                    ? MimePart.CreateView(MimeViewType.Html, wrapper.HtmlBody)
                    : MimePart.CreateView(MimeViewType.PlainText, wrapper.Body));

                var mimePart = builder.Create();
                var msg = new MimeMessage(mimePart);
                using (var stream = new MemoryStream())
                {
                    msg.Write(stream);
                    // The whole MIME message is held in memory twice: once in the stream and once
                    // in the byte array that is base64-encoded.
                    task.LftStorageMessageBody = System.Convert.ToBase64String(stream.ToArray());
                }
            }
        }


        /// <summary>
        /// Keeps only the file-name part of fileName and throws IOException unless the result sits
        /// directly inside tempPath. Example: with tempPath C:\t, the name "a\b.txt" becomes
        /// C:\t\b.txt and passes. The name ".." is kept as "..", so the full path is C:\, whose
        /// directory is null. That gives an empty string, which does not equal C:\t, so the method
        /// throws.
        /// </summary>
        private static string TempFilePath(string tempPath, string fileName)
        {
            var path = Path.Combine(tempPath, Path.GetFileName(fileName));
            // Combining tempPath with "." and normalizing gives the full temp directory without a
            // trailing separator, so C:\t\ and C:\t compare as equal.
            var baseDirectory = Path.GetFullPath(Path.Combine(tempPath, "."))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var parentDirectory = (Path.GetDirectoryName(Path.GetFullPath(path)) ?? string.Empty)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // Paths are compared case-insensitively, matching Windows file system behaviour.
            if (!string.Equals(parentDirectory, baseDirectory, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Attachment file name is not valid: " + fileName);
            }

            return path;
        }

        /// <summary>
        /// The FileStream opened on the temp file is handed to the MIME part and is not disposed in
        /// this method.
        /// </summary>
        private MimeAttachmentPart CreateMimeAttachment(string filename, string contentId, string tempFile)
        {
            // The content type is chosen from the file's extension. The disposition is attachment
            // even though the part goes into InlineAttachments.
            var attachment = MimePart.CreateAttachment(
                new ContentTypeHeader(TnefEncoding.GetDefaultContentTypeForExtension(filename)),
                new ContentDispositionHeader(ContentDispositionType.Attachment) {FileName = filename},
                new FileStream(tempFile, FileMode.Open));
            attachment.ContentId = contentId;

            return attachment;
        }
    }
}
