/*
 * Base for completion steps run after DEM analysis. A subclass implements Complete. The base holds
 * the shared properties, a cancellation flag fixed at construction, and an assignable
 * PostCompletion callback that nothing here invokes. The shared helper converts backing-file
 * attachments back into normal attachments for a plain send, and does nothing when there are none.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal abstract class DemCompletor
    {
        public Action PostCompletion { get; set; }

        public bool Cancel { get; }

        protected readonly CompletionProperties CompletionProperties;

        protected DemCompletor(CompletionProperties completionProperties, bool cancelled)
        {
            CompletionProperties = completionProperties;
            Cancel = cancelled;
        }

        public abstract void Complete();

        protected void ReplaceBackingFileAttachmentsForSend(AttachmentsViewModel attachmentsViewModel, AttachmentProperties attachmentProperties)
        {
            if (attachmentsViewModel.Attachments.Any(a => a.IsBackingFile()))
            {
                // The total is checked before anything is changed, so an oversized message throws
                // with a localized message and leaves the attachments untouched.
                if (attachmentProperties.MessageSizeTotalSizeKb > attachmentProperties.ExchangeMaxSubmitMessageSize)
                {
                    throw new Exception(FileReaderCache.ObrabexFileReader["LargeFilePlainSendErrorMessage"]);
                }

                attachmentsViewModel.DisableLargeFileTransfer();

                // Iterates a snapshot because adding and removing attachments changes the live
                // collection.
                foreach (var attachment in attachmentsViewModel.Attachments.ToArray())
                {
                    try
                    {
                        if (attachment.IsBackingFile())
                        {
                            attachmentsViewModel.AddNormalAttachment(attachment.GetOriginalFileLocation());
                            attachment.Remove();
                        }
                        else
                        {
                            attachment.Restore();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is traced and the loop continues, so one bad attachment does
                        // not stop the rest.
                        Globals.SwitchAddin.Trace(AddinEventIds.FailedToReplaceLftOnSend2, attachment.DisplayName, ex.ToString());
                    }
                }
            }
        }
    }
}
