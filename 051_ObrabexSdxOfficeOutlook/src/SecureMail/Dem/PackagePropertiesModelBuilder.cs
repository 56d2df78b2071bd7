/*
 * Turns an item into the model handed to DEM analysis. The model combines the classification id,
 * subject, sender, recipients, expansion state and persistent tags with three derived values:
 * whether the item has any expiry date, whether large-file transfer applies, and a plain-text
 * body. The two helpers derive the last two values from the item's attachments and body format.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal sealed class PackagePropertiesModelBuilder
    {
        public PackagePropertiesModel Create(IEnumerable<string> recipients, ISdxItemWrapperAbstraction itemWrapper, RecipientExpansionState recipientResultState)
        {
            return new PackagePropertiesModel(itemWrapper.ClassificationId, 
                                              itemWrapper.Subject,
                                              itemWrapper.RetrieveFromAddress(),
                                              itemWrapper.NotAfterUtc != null || itemWrapper.NotBeforeUtc != null,
                                              recipients,
                                              recipientResultState,
                                              IsLargeFileAttachment(itemWrapper),
                                              ConfigureBody(itemWrapper),
                                              itemWrapper.ReadPersistentTags());
        }

        private bool IsLargeFileAttachment(ISdxItemWrapperAbstraction wrapper)
        {
            IAttachmentViewModelAbstraction attachmentsViewModel = wrapper.AttachmentsViewModel;

            // Any backing-file attachment makes this true. Without one, it is true only when
            // large-file transfer is active and at least one attachment is shown in the interface,
            // so an active transfer with only hidden attachments gives false.
            if (!attachmentsViewModel.Attachments.Any(x => x.IsBackingFile()))
            {
                return attachmentsViewModel.LargeFileActive && attachmentsViewModel.Attachments.Any(y => y.ShowInUserInterface);
            }

            return true;
        }

        private string ConfigureBody(ISdxItemWrapperAbstraction mailItem)
        {
            string result = string.Empty;

            if (mailItem == null) return result;

            switch ((OlBodyFormat)mailItem.BodyFormat)
            {
                case OlBodyFormat.olFormatHTML:
                    {
                        // HTML bodies are reduced to plain text, the other listed formats pass the
                        // Body text through, and any unlisted value yields an empty string.
                        result = DEMTextDetection.ConvertToPlainText(mailItem.HtmlBody);
                        break;
                    }
                case OlBodyFormat.olFormatUnspecified:
                case OlBodyFormat.olFormatPlain: 
                case OlBodyFormat.olFormatRichText:
                    {
                        result = mailItem.Body;
                        break;
                    }
            }

            return result;
        }
    }
}
