/*
 * Records acceptance of a send-validation dialog by passing its info-panel message to
 * DialogAccepted. No correlation id or tags are sent.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    public sealed class AnalyticsSendValidationReceiver : INotificationHandler<SendValidationResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsSendValidationReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(SendValidationResponse notification, CancellationToken cancellationToken)
        {
            // Only the message text is recorded.
            _dialogAnalytics.DialogAccepted(notification.SourceMessage.InfoPanel.Message);

            return Task.CompletedTask;
        }
    }
}
