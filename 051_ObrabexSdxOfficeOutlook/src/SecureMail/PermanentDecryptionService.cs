/*
 * Replaces a protected Outlook mail item's contents with a stored, decrypted copy.
 * PermanentDecryptMailItem runs on a worker thread under a process-wide mutex and skips the work
 * when the package ID matches the last one processed. Otherwise it calls PermanentlyDecrypt and
 * saves the item. PermanentlyDecrypt removes the .switch attachments, adds the container's files
 * as normal attachments and, for message packages, restores the inner message's inline parts and
 * body. It also puts a decrypted-status header in front of the body and writes an item property
 * marking the item as decrypted.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using System;
using System.IO;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Mail.Parts;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.PackageProcessor;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    

    [SuppressMessage("Microsoft.Globalization", "CA1303")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]

    internal sealed class PermanentDecryptionService : IPermanentDecryptionService
    {
        /// <summary>
        /// The mutex is static, so all instances in the process share it and decryptions run one at
        /// a time.
        /// </summary>
        private static readonly System.Threading.Mutex Mutex = new System.Threading.Mutex();
        private readonly IEsiSession _session;
        public PermanentDecryptionService(IEsiSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Media GUID of the last package this instance decrypted; asking again for the same
        /// package does nothing.
        /// </summary>
        public string Id { get; set; }

        public async Task PermanentDecryptMailItem(MailItem item, ContainerReader reader, string temporaryPath, SdxPreviewViewModel viewModel)
        {
            await Task.Run(() =>
            {
                try
                {

                    // The mutex is acquired and released on the same thread-pool thread inside
                    // this delegate, which Mutex ownership requires.
                    Mutex.WaitOne();

                    // A missing access info or ID gives a null package ID. If Id is also null, the
                    // comparison treats the package as already done.
                    var packageId = reader.GetAccessInfo()?.Id?.MediaGuid.ToString("N");
                    if (Id != packageId)
                    {
                        PermanentlyDecrypt(item, reader, temporaryPath);
                        // Id is updated only when PermanentlyDecrypt returns without throwing, so
                        // a failed decryption can be retried for the same package.
                        Id = packageId;
                        item.Save();
                    }
                }
                catch (System.Exception e)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.PermanentDecryptionFailed, e.Message);
                    viewModel.SetFailedWithMessage(FileReaderCache.ObrabexFileReader["PermanentDecryptProgressFailed"], e.Message);
                }
                finally
                {
                    Mutex.ReleaseMutex();
                }
            });
        }

        private void PermanentlyDecrypt(MailItem item, ContainerReader containerReader, string temporaryPath)
        {
            // Each run extracts into its own GUID-named folder under the temporary path.
            string destination = Path.Combine(temporaryPath, Guid.NewGuid().ToString());

            Directory.CreateDirectory(destination);

            using (ComObjectWrapper<Attachments> attachments = item.Attachments.WithComCleanup())
            {
                // Package attachments are recognised by a case-sensitive ".switch" ending on the
                // file name.
                attachments.Resource.RemoveAllAttachments(attachment => attachment.FileName.EndsWith(".switch"));

                // In a message package one file is the body itself, so extraction runs only when
                // there are more files. For example, a message package with FileCount 1 holds just
                // the body and adds no attachments.
                if (containerReader.FileCount > (containerReader.IsMessage() ? 1 : 0) )
                {
                    var handler = new NodeExtractor(containerReader);
                    // Only file nodes directly under the root are attached; nested entries are not
                    // walked.
                    foreach (INode node in containerReader.RootNode.Entries.Where(node => node is IFileNode))
                    {
                        // The message body is skipped here because it is used below to rebuild the
                        // mail body.
                        if (!node.Name.Equals("messagebody.eml", StringComparison.OrdinalIgnoreCase))
                        {
                            // A node name that reduces to nothing usable falls back to a GUID plus
                            // the original extension.
                            string fileName = CombineFileName(destination, node.Name, Guid.NewGuid().ToString("n") + Path.GetExtension(node.Name));
                            // A path of 260 characters or more, the Windows MAX_PATH limit, is
                            // replaced by a GUID-based name in the same folder.
                            if (fileName.Length >= 260)
                            {
                                fileName = Path.Combine(destination, Guid.NewGuid().ToString("n") + Path.GetExtension(node.Name));
                            }

                            handler.ExtractNode(node.NodeId, fileName, null);
                            // The attachment takes the node's original name, not the possibly
                            // shortened name on disk.
                            attachments.Resource.AddNormalAttachment(fileName, node.Name);
                        }
                    }
                }

                if (containerReader.IsMessage())
                {
                    // The body node is looked up as "MessageBody.eml". The filter above compares
                    // that name case-insensitively.
                    INode messageBodyNode = containerReader.RootNode.FindChild("MessageBody.eml");

                    var message = new MimeMessage(containerReader.OpenNodeStream(messageBodyNode.NodeId), true, true);

                    if (message.Attachments.Any() )
                    {
                        foreach (MimeAttachmentPart part in message.Attachments)
                        {
                            // Unnamed parts use the fallback name "tempinlinefile". The path can
                            // repeat, so each file is deleted after it is attached.
                            var filename = string.IsNullOrEmpty(part.Name) ? "tempinlinefile" : part.Name;
                            string destinationPath = CombineFileName(destination, filename, "tempinlinefile");

                            using (FileStream fileStream = File.Create(destinationPath))
                            {
                                using (Stream stream = part.CreateContentStreamReader())
                                {
                                    var buffer = new byte[4096];

                                    int bytesRead = 0;
                                    while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                                    {
                                        fileStream.Write(buffer, 0, bytesRead);
                                    }
                                    stream.Close();
                                    fileStream.Close();
                                }
                            }

                            // Each part is attached inline with its Content-ID so cid references
                            // in the HTML body can resolve. The temporary file is then removed,
                            // leaving only the regular extracted attachments in the folder.
                            attachments.Resource.AddInlineAttachment(destinationPath, part.Name, part.ContentId);
                            File.Delete(destinationPath);
                        }
                    }

                    // The HTML view comes first, then plain text. If there is neither, the body
                    // becomes only the header text.
                    if (message.HasHtmlView)
                    {
                        string header = GetDecryptedHeader(containerReader, true, true);
                        item.HTMLBody = HeaderHelper.InsertHtml(message.HtmlView.Content, header);
                    }
                    else if (message.PlainTextView != null)
                    {
                        item.Body = GetDecryptedHeader(containerReader, false, true) + "\r\n" + message.PlainTextView.Content;
                    }
                    else
                    {
                        item.Body = GetDecryptedHeader(containerReader, false, true);
                    }
                }
                else if (item.BodyFormat == OlBodyFormat.olFormatHTML)
                {
                    string decryptedHeader = GetDecryptedHeader(containerReader, true, false);
                    item.HTMLBody = HeaderHelper.InsertHtml(item.HTMLBody, decryptedHeader);

                }
                else if (item.BodyFormat == OlBodyFormat.olFormatPlain)
                {
                    item.Body = GetDecryptedHeader(containerReader, false, false) + "\r\n" + item.Body;
                }

                using (ComObjectWrapper<ItemProperties> properties = item.ItemProperties.WithComCleanup())
                {
                    // The stored record carries the package's server, media ID, sensitivity and,
                    // when known, its organisation.
                    properties.Resource.SetSwitchDecrypted(GetDecryptedSwitchMessage(containerReader.GetAccessInfo()));
                }
            }
        }

        private static string CombineFileName(string folder, string name, string fallbackName)
        {
            string fileName = Path.GetFileName(name ?? string.Empty);
            if (string.IsNullOrEmpty(fileName) || fileName.Trim('.', ' ').Length == 0)
            {
                fileName = fallbackName;
            }

            return Path.Combine(folder, fileName);
        }

        public DecryptedSwitchMessage GetDecryptedSwitchMessage(MediaAccessInfo accessInfo)
        {
            // accessInfo itself must not be null. Without an ID, the package cannot be identified,
            // so no record is built.
            if (accessInfo.Id == null)
            {
                return null;
            }
            var decryptedSwitchMessage = new DecryptedSwitchMessage
            {
                Server = accessInfo.Id.ServerName,
                MediaId = accessInfo.Id.MediaGuid.ToString("N"),
                Sensitivity = (long)accessInfo.Sensitivity,
            };

           if (accessInfo.Id.OrganizationId.HasValue)
            {
                // Organisation is set only when present, written as a GUID in "n" form without
                // dashes.
                decryptedSwitchMessage.Organisation = accessInfo.Id.OrganizationId.Value.ToString("N");

            }
            return decryptedSwitchMessage;

        }
        
        
        private string GetDecryptedHeader(ContainerReader containerReader, bool html, bool isMessage)
        {
            // Local time is read once and passed to the header builder.
            var now = DateTime.Now;

            DEMPolicy policy = null;
            // The DEM policy is read only while signed in; otherwise a null policy is passed on.
            if (_session.SessionStatus().IsSignedIn)
            {
                policy = _session.Policies().GetDemPolicy();
            }

            // Flags start empty and gain Html, IntegrityVerified and IsAttachment as they apply.
            // For example, an HTML body from a message package whose integrity was verified gets
            // Html and IntegrityVerified.
            var flags = (GetDecryptedHeaderOptions) 0;

            if (html)
            {
                flags |= GetDecryptedHeaderOptions.Html;
            }
            if (containerReader.IntegrityVerified)
            {
                flags |= GetDecryptedHeaderOptions.IntegrityVerified;
            }

            if (!isMessage)
            {
                flags |= GetDecryptedHeaderOptions.IsAttachment;
            }

            // If there is no access info, or a NullReferenceException occurs while building the
            // header, the header is empty and the body update still goes ahead.
            MediaAccessInfo accessInfo = containerReader.GetAccessInfo();

            if (accessInfo != null)
            {
                try
                {
                    return accessInfo.GetDecryptedHeader(policy, now, containerReader.PackageLabel, flags);
                }
                catch (NullReferenceException e)
                {
                    Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, e.StackTrace );
                }
                
            }
            return String.Empty;
        }
    }
}
