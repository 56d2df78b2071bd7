/*
 * Traces LogTagRequestDropDownSelected for each TagRequestDropDownResponse notification and passes
 * the response's SelectedItemId along with the event.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LogListeners
{
    internal class LogTagRequestDropDownReceiver : INotificationHandler<TagRequestDropDownResponse>
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public LogTagRequestDropDownReceiver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public Task Handle(TagRequestDropDownResponse notification, CancellationToken cancellationToken)
        {
            // The selected item id travels with the event id, so the trace records which entry was
            // chosen.
            _traceSource.Trace(AddinEventIds.LogTagRequestDropDownSelected, notification.SelectedItemId);

            return Task.CompletedTask;
        }
    }
}
