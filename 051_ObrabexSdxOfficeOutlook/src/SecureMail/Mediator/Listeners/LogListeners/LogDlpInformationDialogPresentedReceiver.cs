/*
 * Records a DlpInformationDialogPresentedMessage notification as a single LogDlpInformationDialog
 * trace event. No field of the message is used.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogDlpInformationDialogPresentedReceiver : INotificationHandler<DlpInformationDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogDlpInformationDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(DlpInformationDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Every published notification produces exactly one trace call, and the handler then
            // finishes synchronously with a completed task.
            _traceSource.Trace(AddinEventIds.LogDlpInformationDialog);

            return Task.CompletedTask;
        }
    }
}
