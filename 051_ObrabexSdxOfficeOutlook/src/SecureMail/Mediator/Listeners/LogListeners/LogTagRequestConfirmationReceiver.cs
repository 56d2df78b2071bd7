/*
 * Traces LogTagRequestDialogConfirmed for each TagRequestMatchesConfirmationResponse notification.
 * Nothing from the response is recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogTagRequestConfirmationReceiver : INotificationHandler<TagRequestMatchesConfirmationResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogTagRequestConfirmationReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(TagRequestMatchesConfirmationResponse notification, CancellationToken cancellationToken)
        {
            // Only the event id is traced, and the handler finishes synchronously with a completed
            // task.
            _traceSource.Trace(AddinEventIds.LogTagRequestDialogConfirmed);

            return Task.CompletedTask;
        }
    }
}
