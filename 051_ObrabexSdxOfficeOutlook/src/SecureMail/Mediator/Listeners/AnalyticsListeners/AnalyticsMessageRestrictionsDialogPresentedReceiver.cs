/*
 * Records that a message-restrictions dialog was shown. The info-panel message is passed to
 * DialogPresented, marshalled through IMarshalObject.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsMessageRestrictionsDialogPresentedReceiver : INotificationHandler<MessageRestrictionsDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;
        private readonly IMarshalObject _marshalObject;

        public AnalyticsMessageRestrictionsDialogPresentedReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
        {
            _dialogAnalytics = dialogAnalytics;
            _marshalObject = marshalObject;
        }

        public Task Handle(MessageRestrictionsDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Goes through RunOnMainThread, unlike the handlers that call IDialogAnalytics
            // directly. The returned task is already completed.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogPresented, notification.SourceMessage.InfoPanel.Message);

            return Task.CompletedTask;
        }
    }
}
