/*
 * Immutable result of an explorer reply event, holding only whether to cancel.
 */
namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses
{
    internal class ExplorerReplyEventResponse : IExplorerEventResponse
    {
        public ExplorerReplyEventResponse(bool cancel)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; }
    }
}
