/*
 * Records a tag-request drop-down response as two events. The selected item id is logged first,
 * then the acceptance with message, tags, match categories and OK button text.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsTagRequestDropDownReceiver : INotificationHandler<TagRequestDropDownResponse>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsTagRequestDropDownReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(TagRequestDropDownResponse notification, CancellationToken cancellationToken)
        {
            // Precedes the acceptance event. Both use the same correlation id string, so the
            // selection and acceptance can be matched.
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
