/*
 * Captures an item's size figures once, at construction: the message size, the byte total of
 * backing-file attachments only, their sum in whole kilobytes, and the item's maximum submit size.
 */
using System;
using System.Linq;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal sealed class AttachmentProperties
    {
        public long MessageSize { get; }
        public long AttachmentsSize { get; }
        public long MessageSizeTotalSizeKb { get; }
        public long ExchangeMaxSubmitMessageSize { get; }
        public long AttachmentsSizeInKb => AttachmentsSize / 1024;

        public Predicate<long> ExceedsRegistryMaxSize()
        {
            // The returned predicate is true when its argument is larger than that kilobyte total.
            return greaterThan => greaterThan > MessageSizeTotalSizeKb;
        }

        public AttachmentProperties(ISdxItemWrapperAbstraction itemWrapper)
        {
            MessageSize = itemWrapper.Size;
            AttachmentsSize = itemWrapper.AttachmentsViewModel.Attachments.Where(a => a.IsBackingFile()).Sum(a => a.Size);
            // Integer division truncates, so 1500 + 600 bytes gives 2100 / 1024 = 2.
            MessageSizeTotalSizeKb = (AttachmentsSize + MessageSize) / 1024;
            ExchangeMaxSubmitMessageSize = itemWrapper.GetMaxSubmitMessageSize();
        }
    }
}
