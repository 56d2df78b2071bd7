/*
 * Traces LogMechanismDialog when a MechanismDialogPresentedMessage notification arrives and
 * ignores the message's contents.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogMechanismDialogPresentedReceiver : INotificationHandler<MechanismDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogMechanismDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(MechanismDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // One trace call per notification, with no arguments besides the event id, and then a
            // completed task is returned.
            _traceSource.Trace(AddinEventIds.LogMechanismDialog);

            return Task.CompletedTask;
        }
    }
}
