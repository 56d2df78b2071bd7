/*
 * Traces LogSecurityDialogConfirmed when a SecurityConfirmationResponse notification is published,
 * without reading any of the response's fields.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogSecurityConfirmationReceiver : INotificationHandler<SecurityConfirmationResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogSecurityConfirmationReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(SecurityConfirmationResponse notification, CancellationToken cancellationToken)
        {
            // One trace call per notification, followed by an already completed task.
            _traceSource.Trace(AddinEventIds.LogSecurityDialogConfirmed);

            return Task.CompletedTask;
        }
    }
}
