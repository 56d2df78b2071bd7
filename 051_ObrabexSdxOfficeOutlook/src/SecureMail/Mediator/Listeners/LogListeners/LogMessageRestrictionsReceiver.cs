/*
 * Traces LogMessageRestrictionDialogConfirmed each time a MessageRestrictionsResponse notification
 * is published. None of the response's data is recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogMessageRestrictionsReceiver : INotificationHandler<MessageRestrictionsResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogMessageRestrictionsReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(MessageRestrictionsResponse notification, CancellationToken cancellationToken)
        {
            // One trace call per response; the task returned is already complete.
            _traceSource.Trace(AddinEventIds.LogMessageRestrictionDialogConfirmed);

            return Task.CompletedTask;
        }
    }
}
