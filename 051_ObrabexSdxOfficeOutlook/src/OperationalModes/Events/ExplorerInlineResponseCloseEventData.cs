/*
 * Carries the inline response being closed, used to find its wrappers in the store.
 */
namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal class ExplorerInlineResponseCloseEventData : IExplorerEvent
    {
        public ExplorerInlineResponseCloseEventData(object response)
        {
            Response = response;
        }

        public object Response { get; }
    }
}
