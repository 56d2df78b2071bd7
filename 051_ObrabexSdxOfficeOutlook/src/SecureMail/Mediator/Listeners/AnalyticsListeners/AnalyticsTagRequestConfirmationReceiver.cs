/*
 * Records acceptance of a tag-request matches confirmation. It sends message, correlation id,
 * tags, localised match categories and OK button text to UserPolicyDialogAccepted.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal class AnalyticsTagRequestConfirmationReceiver : INotificationHandler<TagRequestMatchesConfirmationResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsTagRequestConfirmationReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(TagRequestMatchesConfirmationResponse notification, CancellationToken cancellationToken)
        {
            // Called on the handler's thread. The category sequence is lazy until the analytics
            // side enumerates it.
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
