/*
 * Records a trace entry for each published ConfirmResponse, as one of possibly several handlers of
 * that notification.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogConfirmReceiver : INotificationHandler<ConfirmResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogConfirmReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(ConfirmResponse notification, CancellationToken cancellationToken)
        {
            // Only the fact that a confirmation happened is logged; the notification's fields are
            // ignored.
            _traceSource.Trace(AddinEventIds.LogDialogConfirmed);
            return Task.CompletedTask;
        }
    }
}
