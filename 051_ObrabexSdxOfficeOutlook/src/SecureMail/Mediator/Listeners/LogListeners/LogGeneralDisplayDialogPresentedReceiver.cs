/*
 * Emits the LogGeneralDisplayDialog trace event for each GeneralDisplayDialogPresentedMessage
 * notification and reads nothing from the message itself.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogGeneralDisplayDialogPresentedReceiver : INotificationHandler<GeneralDisplayDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogGeneralDisplayDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(GeneralDisplayDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // The trace carries the event id alone, and the handler returns a completed task, so
            // no asynchronous work is awaited.
            _traceSource.Trace(AddinEventIds.LogGeneralDisplayDialog);

            return Task.CompletedTask;
        }
    }
}
