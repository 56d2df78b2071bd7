/*
 * Writes LogMessageRestrictionDialog to the add-in trace source for each
 * MessageRestrictionsDialogPresentedMessage notification and ignores the message content.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogMessageRestrictionsDialogPresentedReceiver : INotificationHandler<MessageRestrictionsDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogMessageRestrictionsDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(MessageRestrictionsDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Only the event id is traced, and the handler then returns a completed task without
            // awaiting anything.
            _traceSource.Trace(AddinEventIds.LogMessageRestrictionDialog);

            return Task.CompletedTask;
        }
    }
}
