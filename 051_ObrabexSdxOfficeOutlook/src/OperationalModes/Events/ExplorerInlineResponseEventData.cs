/*
 * Carries an inline response item and the mail it answers. The previous email configures the
 * wrapper's email state only on first handling.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal sealed class ExplorerInlineResponseEventData : IExplorerEvent
    {
        public ExplorerInlineResponseEventData(object response, MailItem previousEmail)
        {
            Response = response;
            PreviousEmail = previousEmail;
        }

        public object Response { get; }
        public MailItem PreviousEmail { get; }
    }
}
