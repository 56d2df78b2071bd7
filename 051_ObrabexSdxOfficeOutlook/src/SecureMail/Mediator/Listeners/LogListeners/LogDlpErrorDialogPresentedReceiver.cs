/*
 * Writes the LogDlpErrorDialog trace event each time a DlpErrorDialogPresentedMessage is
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
    internal class LogDlpErrorDialogPresentedReceiver : INotificationHandler<DlpErrorDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogDlpErrorDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(DlpErrorDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // MediatR calls this alongside any other handlers of the same notification, and it
            // returns a task that is already complete.
            _traceSource.Trace(AddinEventIds.LogDlpErrorDialog);

            return Task.CompletedTask;
        }
    }
}
