/*
 * Traces LogRbpConnectionWarningDialog each time an RbpConnectionWarningDialogPresentedMessage
 * notification is published, and ignores the message payload.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogRbpConnectionWarningDialogPresentedReceiver : INotificationHandler<RbpConnectionWarningDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogRbpConnectionWarningDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(RbpConnectionWarningDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Only the event id is traced; the handler returns a completed task and does no
            // asynchronous work.
            _traceSource.Trace(AddinEventIds.LogRbpConnectionWarningDialog);

            return Task.CompletedTask;
        }
    }
}
