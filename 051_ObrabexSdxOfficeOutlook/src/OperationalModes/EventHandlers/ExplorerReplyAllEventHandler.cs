/*
 * Turns an explorer reply-all event into a reply call on the shared wrapper events with replyAll
 * true. It returns whether the reply should be cancelled.
 */
using System;
using System.ComponentModel;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class ExplorerReplyAllEventHandler : IExplorerEventHandler<ExplorerReplyAllEventData, ExplorerReplyAllEventResponse>
    {
        private readonly IWrapperEvents _wrapperEvents;

        public ExplorerReplyAllEventHandler(
            IWrapperEvents wrapperEvents)
        {
            _wrapperEvents = wrapperEvents;
        }

        public ExplorerReplyAllEventResponse HandleEvent(ExplorerReplyAllEventData eventData)
        {
            
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData cannot be null");
            }
            // Cancel starts false, and only the reply handler's sensitivity check on the parent
            // mail can set it.
            var args = new CancelEventArgs();
            // Passing true makes the reply handler trace "all" and record the analytics response
            // as ReplyAll.
            _wrapperEvents.OnItemReplying(eventData.PreviousMailItem, eventData.Response, args, true);

            return new ExplorerReplyAllEventResponse(args.Cancel);
        }
    }
}
