/*
 * Immutable result of an explorer reply-all event, holding only whether to cancel.
 */
namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses
{
    internal class ExplorerReplyAllEventResponse : IExplorerEventResponse
    {
        public ExplorerReplyAllEventResponse(bool cancel)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; }
    }
}
