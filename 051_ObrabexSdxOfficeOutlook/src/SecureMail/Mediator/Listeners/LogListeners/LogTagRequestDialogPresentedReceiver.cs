/*
 * Writes LogTagRequestDialogPresented for each TagRequestDialogPresentedMessage notification, and
 * the message itself is not inspected.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogTagRequestDialogPresentedReceiver : INotificationHandler<TagRequestDialogPresentedMessage>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogTagRequestDialogPresentedReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(TagRequestDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // One trace call per published notification, after which the handler returns an
            // already completed task.
            _traceSource.Trace(AddinEventIds.LogTagRequestDialogPresented);

            return Task.CompletedTask;
        }
    }
}
