/*
 * Records a security drop-down response as two events. The selected item id is logged first, then
 * the acceptance with message, tags, categories and OK button text.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsSecurityDropDownReceiver : INotificationHandler<SecurityDropDownResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsSecurityDropDownReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(SecurityDropDownResponse notification, CancellationToken cancellationToken)
        {
            // Logged before the acceptance. Both calls share the correlation id string, so the two
            // events can be tied together.
            _dialogAnalytics.UserPolicyDialogItemSelected(notification.SourceMessage.CorrelationId.ToString(), notification.SelectedItemId);

            _dialogAnalytics.UserPolicyDialogAccepted(
                notification.SourceMessage.InfoPanel.Message,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Tags,
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory),
                notification.SourceMessage.Buttons.OkButton.Text);

            return Task.FromResult(true);
        }
    }
}
