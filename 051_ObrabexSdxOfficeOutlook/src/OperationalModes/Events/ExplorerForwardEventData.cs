/*
 * Immutable carrier for an explorer forward: the mail being forwarded and the new response item,
 * held as object.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal sealed class ExplorerForwardEventData : IExplorerEvent
    {
        public ExplorerForwardEventData(MailItem previousMailItem, object response)
        {
            PreviousMailItem = previousMailItem;
            Response = response;
        }

        public MailItem PreviousMailItem { get; }
        public object Response { get; }
    }
}
