/*
 * Writes LogSendValidationDialogConfirmed to the add-in trace source each time a
 * SendValidationResponse notification arrives, without recording its contents.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogSendValidationReceiver : INotificationHandler<SendValidationResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogSendValidationReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(SendValidationResponse notification, CancellationToken cancellationToken)
        {
            // One event per response, and a completed task is returned.
            _traceSource.Trace(AddinEventIds.LogSendValidationDialogConfirmed);

            return Task.CompletedTask;
        }
    }
}
