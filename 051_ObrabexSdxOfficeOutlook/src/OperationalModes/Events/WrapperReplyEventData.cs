/*
 * Bundles what the reply handler needs: the parent mail, new item, caller's CancelEventArgs,
 * reply-all flag, and Email entry. The handler writes its cancel decision into the shared args,
 * and attaches a newly created wrapper to the Email.
 */
using System.ComponentModel;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal class WrapperReplyEventData : IWrapperEvent
    {
        public MailItem Parent { get; }
        public object Item { get; }
        public CancelEventArgs CancelEventArgs { get; }
        public bool ReplyAll { get; }
        public Email Email { get; }

        public WrapperReplyEventData(MailItem parent, object item, CancelEventArgs cancelEventArgs, bool replyAll, Email email)
        {
            Parent = parent;
            Item = item;
            CancelEventArgs = cancelEventArgs;
            ReplyAll = replyAll;
            Email = email;
        }
    }
}
