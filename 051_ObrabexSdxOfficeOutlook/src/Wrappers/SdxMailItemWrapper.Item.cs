/*
 * Attaches the wrapper to one mail item. WithItem gives it a stable id stored on the item, creates
 * its attachment and preview view models, and hooks ten item events. Dispose removes the same ten
 * handlers once and, when disposing, releases the notifier, the preview view model and the mail
 * context. WithItem has to run before Dispose has anything to unhook.
 */
namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;

    /// <summary>
    /// Binds the wrapper to its mail item: the item's id, the attachment and preview view models,
    /// and the item's events, which Dispose unhooks again.
    /// </summary>
    internal sealed partial class SdxMailItemWrapper
    {
        private bool _disposed;

        public SdxMailItemWrapper WithItem(object item)
        {
            // The cast throws for an item that isn't a MailItem.
            _item = (MailItem)item;
            // An id already stored on the item is reused. Otherwise a new GUID is written back, so
            // a later wrapper of the same item finds the same id.
            Id = SwitchItemProperties.GetMessageIdentification(_item.ItemProperties) ?? Guid.NewGuid();
            if (SwitchItemProperties.GetMessageIdentification(_item.ItemProperties) == null)
            {
                SwitchItemProperties.SetMessageIdentification(_item.ItemProperties, Id);
            }

            // The lambda reads MailContext each time it runs, so the view model sees the current
            // context, not the one at construction.
            _attachmentsViewModel = new AttachmentsViewModel(_item, MailProperties, () => MailContext);
            _previewViewModel = new SdxPreviewViewModel(_mediaInfoProvider, _session);

            // Events are reached through ItemEvents_10_Event because names such as Send, Reply and
            // Forward are also MailItem methods.
            var events = (ItemEvents_10_Event)_item;
            events.Send += OnItemSend;
            events.Write += OnItemWrite;
            events.AfterWrite += OnAfterWrite;
            events.Open += OnItemOpen;
            events.Reply += OnItemReply;
            events.ReplyAll += OnItemReplyAll;
            events.Forward += OnItemForward;
            events.CustomPropertyChange += OnCustomPropertyChange;
            events.AttachmentAdd += AttachmentAddWithEvent;
            events.AttachmentRemove += AttachmentRemove;
            return this;
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // _item is null when WithItem never ran, and then there are no handlers to remove.
            if (_item != null)
            {
                var events = (ItemEvents_10_Event)_item;
                events.Send -= OnItemSend;
                events.Write -= OnItemWrite;
                events.AfterWrite -= OnAfterWrite;
                events.Open -= OnItemOpen;
                events.Reply -= OnItemReply;
                events.ReplyAll -= OnItemReplyAll;
                events.Forward -= OnItemForward;
                events.CustomPropertyChange -= OnCustomPropertyChange;
                events.AttachmentAdd -= AttachmentAddWithEvent;
                events.AttachmentRemove -= AttachmentRemove;
            }

            // The notifier, the preview view model and the mail context are released only on the
            // disposing path.
            if (disposing)
            {
                _notifier?.Dispose();
                _previewViewModel?.Dispose();
                MailContext?.Dispose();
            }
        }
    }
}
