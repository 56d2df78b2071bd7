/*
 * Records that a dialog was rejected. The info-panel message is passed to DialogCancelled through
 * IMarshalObject.RunOnMainThread.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsRejectReceiver : INotificationHandler<RejectResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;
        private readonly IMarshalObject _marshalObject;

        public AnalyticsRejectReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
        {
            _dialogAnalytics = dialogAnalytics;
            _marshalObject = marshalObject;
        }

        public Task Handle(RejectResponse notification, CancellationToken cancellationToken)
        {
            // The cancel event is marshalled. The result task is already completed with true.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogCancelled, notification.SourceMessage.InfoPanel.Message);

            return Task.FromResult(true);
        }
    }
}
