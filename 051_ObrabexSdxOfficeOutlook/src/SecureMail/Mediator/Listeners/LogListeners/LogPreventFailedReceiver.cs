/*
 * Handles RbpConnectionWarningResponse notifications by tracing LogPreventFailedDialogConfirmed
 * together with the string form of the injected suppression state.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogPreventFailedReceiver : INotificationHandler<RbpConnectionWarningResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;
        private readonly ISuppressionState _suppressionState;

        public LogPreventFailedReceiver(ITraceSource<AddinEventIds> traceSource, ISuppressionState suppressionState)
        {
            _traceSource = traceSource;
            _suppressionState = suppressionState;
        }

        public Task Handle(RbpConnectionWarningResponse notification, CancellationToken cancellationToken)
        {
            // The suppression state is read when the notification is handled, so the trace shows
            // whatever state that shared object holds at that moment, converted by its ToString.
            _traceSource.Trace(AddinEventIds.LogPreventFailedDialogConfirmed, _suppressionState.State.ToString());

            return Task.CompletedTask;
        }
    }
}
