/*
 * Immutable carrier for an explorer reply: the mail being answered and the new response item, held
 * as object.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal sealed class ExplorerReplyEventData : IExplorerEvent
    {
        public ExplorerReplyEventData(MailItem previousMailItem, object response)
        {
            PreviousMailItem = previousMailItem;
            Response = response;
        }

        public MailItem PreviousMailItem { get; }
        public object Response { get; }
    }
}
