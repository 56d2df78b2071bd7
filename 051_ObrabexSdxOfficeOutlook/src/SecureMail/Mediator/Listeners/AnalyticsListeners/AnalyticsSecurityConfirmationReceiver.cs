/*
 * Records acceptance of a security-confirmation dialog. It sends message, correlation id, tags,
 * the localised match categories and the OK button text.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsSecurityConfirmationReceiver : INotificationHandler<SecurityConfirmationResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsSecurityConfirmationReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(SecurityConfirmationResponse notification, CancellationToken cancellationToken)
        {
            // The OK button text is recorded even though this is a confirmation response. The
            // category projection stays lazy until enumerated.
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
