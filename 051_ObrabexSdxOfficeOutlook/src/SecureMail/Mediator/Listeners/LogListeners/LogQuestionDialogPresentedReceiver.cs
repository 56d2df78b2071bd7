/*
 * Traces LogQuestionDialog for each QuestionDialogPresentedMessage notification and does not read
 * the message's contents.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogQuestionDialogPresentedReceiver : INotificationHandler<QuestionDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogQuestionDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(QuestionDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // A single event id is written, and the handler finishes synchronously by returning a
            // completed task.
            _traceSource.Trace(AddinEventIds.LogQuestionDialog);

            return Task.CompletedTask;
        }
    }
}
