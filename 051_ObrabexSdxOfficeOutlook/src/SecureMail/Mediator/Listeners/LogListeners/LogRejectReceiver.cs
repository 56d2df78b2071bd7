/*
 * Traces LogDialogRejected for every RejectResponse notification. Nothing from the response is
 * recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogRejectReceiver : INotificationHandler<RejectResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogRejectReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(RejectResponse notification, CancellationToken cancellationToken)
        {
            // All rejections map to this one event id, so the trace does not show which dialog was
            // rejected.
            _traceSource.Trace(AddinEventIds.LogDialogRejected);

            return Task.CompletedTask;
        }
    }
}
