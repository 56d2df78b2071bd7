/*
 * Traces LogSendValidationDialog whenever a SendValidationDialogPresentedMessage notification is
 * published. The message's contents are not read.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogSendValidationDialogPresentedReceiver : INotificationHandler<SendValidationDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogSendValidationDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(SendValidationDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // A single trace call with only the event id, after which the handler returns a
            // completed task.
            _traceSource.Trace(AddinEventIds.LogSendValidationDialog);

            return Task.CompletedTask;
        }
    }
}
