/*
 * Records that a send-validation dialog was presented by passing its info-panel message to
 * DialogPresented.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsSendValidationDialogPresentedReceiver : INotificationHandler<SendValidationDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsSendValidationDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(SendValidationDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Called directly rather than through IMarshalObject, unlike the error and
            // restrictions dialog handlers.
            _dialogAnalytics.DialogPresented(notification.SourceMessage.InfoPanel.Message);

            return Task.CompletedTask;
        }
    }
}
