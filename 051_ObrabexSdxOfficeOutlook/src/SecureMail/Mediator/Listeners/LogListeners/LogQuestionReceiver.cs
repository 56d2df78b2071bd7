/*
 * Records each QuestionResponse notification as a LogQuestionDialogConfirmed trace event. The
 * response's contents are not logged.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogQuestionReceiver : INotificationHandler<QuestionResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogQuestionReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(QuestionResponse notification, CancellationToken cancellationToken)
        {
            // The trace carries no answer data, only the event id, and a completed task is
            // returned.
            _traceSource.Trace(AddinEventIds.LogQuestionDialogConfirmed);

            return Task.CompletedTask;
        }
    }
}
