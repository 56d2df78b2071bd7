/*
 * Turns an explorer forward event into a forwarding call on the shared wrapper events. It then
 * reports whether that path asked to cancel.
 */
using System;
using System.ComponentModel;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class ExplorerForwardEventHandler : IExplorerEventHandler<ExplorerForwardEventData, ExplorerForwardEventResponse>
    {
        private readonly IWrapperEvents _wrapperEvents;

        public ExplorerForwardEventHandler(
            IWrapperEvents wrapperEvents)
        {
            _wrapperEvents = wrapperEvents;
        }

        public ExplorerForwardEventResponse HandleEvent(ExplorerForwardEventData eventData)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData cannot be null");
            }

            // A fresh CancelEventArgs starts with Cancel false, so the forward goes ahead unless
            // the forward handler sets it.
            var args = new CancelEventArgs();
            _wrapperEvents.OnItemForwarding(eventData.PreviousMailItem, eventData.Response, args);

            // Only the cancel flag travels back, and the caller acts on it.
            return new ExplorerForwardEventResponse(args.Cancel);
        }

    }
}
