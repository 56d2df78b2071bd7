/*
 * Bundles what the forward handler needs. That is the parent mail, the new item, and the caller's
 * CancelEventArgs, which the handler writes its decision into. It also holds the Email entry that
 * a newly created wrapper is attached to.
 */
using System.ComponentModel;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal class WrapperForwardEventData : IWrapperEvent
    {
        public MailItem Parent { get; }
        public object Item { get; }
        public CancelEventArgs CancelEventArgs { get; }
        public Email Email { get; }

        public WrapperForwardEventData(MailItem parent, object item, CancelEventArgs cancelEventArgs, Email email)
        {
            Parent = parent;
            Item = item;
            CancelEventArgs = cancelEventArgs;
            Email = email;
        }

    }
}
