/*
 * Turns an explorer reply event into a reply call on the shared wrapper events with replyAll
 * false. It returns whether the reply should be cancelled.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using System;
using System.ComponentModel;

using Microsoft.Office.Interop.Outlook;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events.Responses;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class ExplorerReplyEventHandler : IExplorerEventHandler<ExplorerReplyEventData, ExplorerReplyEventResponse>
    {
        private readonly IWrapperEvents _wrapperEvents;

        public ExplorerReplyEventHandler(
            IWrapperEvents wrapperEvents)
        {
            _wrapperEvents = wrapperEvents;
        }

        public ExplorerReplyEventResponse HandleEvent(ExplorerReplyEventData eventData)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData cannot be null");
            }

            // Cancel starts false, and only the reply handler's sensitivity check on the parent
            // mail can set it.
            var args = new CancelEventArgs();
            // Passing false selects a plain reply, which the reply handler records in analytics as
            // Reply rather than ReplyAll.
            _wrapperEvents.OnItemReplying(eventData.PreviousMailItem, eventData.Response, args,false);

            return new ExplorerReplyEventResponse(args.Cancel);

        }
    }
}
