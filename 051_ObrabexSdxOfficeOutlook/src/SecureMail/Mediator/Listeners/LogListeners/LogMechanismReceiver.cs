/*
 * Traces LogMechanismDropDownConfirmed each time a MechanismResponse is published, and passes
 * along the response's SelectedItemId.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogMechanismReceiver : INotificationHandler<MechanismResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogMechanismReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(MechanismResponse notification, CancellationToken cancellationToken)
        {
            // Unlike most of the log receivers, this one forwards a value from the message, so the
            // selected item id is recorded with the event.
            _traceSource.Trace(AddinEventIds.LogMechanismDropDownConfirmed, notification.SelectedItemId);

            return Task.CompletedTask;
        }
    }
}
