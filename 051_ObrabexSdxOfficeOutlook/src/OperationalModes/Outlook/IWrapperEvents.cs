/*
 * Routes Outlook item events to wrappers: finding or adding a wrapper for an item, then handling
 * opening, replying, forwarding and sending, and closing an Email.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;
using System.ComponentModel;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
    internal interface IWrapperEvents
    {
        ISdxWrapper GetWrapperForItem(object item);
        /// <summary>
        /// email defaults to null, so a wrapper can be added without an existing Email.
        /// </summary>
        ISdxWrapper AddItemWrapper(object item, bool inLineResponse, Email email = null);
        void OnItemOpening(ISdxItemWrapper wrapper, CancelEventArgs args);
        void OnItemReplying(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs, bool replyAll);
        void OnItemReplying(MailItem parent, object item, CancelEventArgs cancelEventArgs, bool replyAll);
        /// <summary>
        /// Unlike the MailItem overload below, this forwarding overload takes an extra bool.
        /// </summary>
        void OnItemForwarding(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs, bool arg4);
        void OnItemForwarding(MailItem parent, object item, CancelEventArgs cancelEventArgs);
        void ItemSending(ISdxItemWrapper wrapper, SendResult sendResult);
        void Close(Email email);
    }
}
