/*
 * Traces LogErrorDialog whenever an ErrorResponse notification is published. The response's
 * contents are not passed to the trace.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogErrorReceiver : INotificationHandler<ErrorResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogErrorReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(ErrorResponse notification, CancellationToken cancellationToken)
        {
            // Only the event id is traced, so different errors cannot be told apart in this trace
            // entry.
            _traceSource.Trace(AddinEventIds.LogErrorDialog);

            return Task.CompletedTask;
        }
    }
}
