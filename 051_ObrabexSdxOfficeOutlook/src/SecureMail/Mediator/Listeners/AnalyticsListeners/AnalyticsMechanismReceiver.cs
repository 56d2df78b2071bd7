/*
 * Records the user's response to a mechanism dialog as two analytics events: the selected item
 * first, then the acceptance. Both events are keyed by the source message's correlation id as a
 * string.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsMechanismReceiver : INotificationHandler<MechanismResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsMechanismReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(MechanismResponse notification, CancellationToken cancellationToken)
        {
            _dialogAnalytics.UserPolicyDialogItemSelected(notification.SourceMessage.CorrelationId.ToString(),
                notification.SelectedItemId);

            // The Message text is used unless it is null or empty, in which case Title is used.
            // For example, Message "" with Title "Confirm" records "Confirm".
            _dialogAnalytics.UserPolicyDialogAccepted(
                !string.IsNullOrEmpty(notification.SourceMessage.InfoPanel.Message)
                    ? notification.SourceMessage.InfoPanel.Message
                    : notification.SourceMessage.InfoPanel.Title,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Tags,
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory),
                notification.SourceMessage.Buttons.OkButton.Text);

            return Task.FromResult(true);
        }
    }
}
