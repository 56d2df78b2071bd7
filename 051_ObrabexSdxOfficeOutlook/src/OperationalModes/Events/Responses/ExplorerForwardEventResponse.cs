/*
 * Immutable result of an explorer forward event, holding only whether to cancel.
 */
namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses
{
    internal class ExplorerForwardEventResponse : IExplorerEventResponse
    {
        public ExplorerForwardEventResponse(bool cancel)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; }
    }
}
