/*
 * Logs LogGeneralDisplayErrorDialog through the add-in trace source each time a
 * GeneralDisplayErrorDialogPresentedMessage is published.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogGeneralDisplayErrorDialogPresentedReceiver : INotificationHandler<GeneralDisplayErrorDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogGeneralDisplayErrorDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(GeneralDisplayErrorDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // The notification's payload is not inspected; one event id is traced for each
            // notification, and the task returned is already complete.
            _traceSource.Trace(AddinEventIds.LogGeneralDisplayErrorDialog);

            return Task.CompletedTask;
        }
    }
}
