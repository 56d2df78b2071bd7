/*
 * Writes a trace event whenever a DlpCancelledMessage notification is published, alongside any
 * other handlers of that notification.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogCancelledReceiver : INotificationHandler<DlpCancelledMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogCancelledReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(DlpCancelledMessage notification, CancellationToken cancellationToken)
        {
            // The notification's contents are not used, and the handler completes synchronously
            // with an already finished task.
            _traceSource.Trace(AddinEventIds.LogDlpInformationDialogCancelled);
            return Task.CompletedTask;
        }
    }
}
