/*
 * Traces LogSecurityDropDownConfirmed for each SecurityDropDownResponse notification and includes
 * the response's SelectedItemId in the trace.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogSecurityDropDownReceiver : INotificationHandler<SecurityDropDownResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogSecurityDropDownReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(SecurityDropDownResponse notification, CancellationToken cancellationToken)
        {
            // The selected item id is forwarded as a trace argument, so the chosen entry is
            // recorded together with the event.
            _traceSource.Trace(AddinEventIds.LogSecurityDropDownConfirmed, notification.SelectedItemId);

            return Task.CompletedTask;
        }
    }
}
