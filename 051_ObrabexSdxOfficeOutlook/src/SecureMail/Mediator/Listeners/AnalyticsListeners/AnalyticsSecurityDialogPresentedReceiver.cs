/*
 * Records that a security dialog was presented. It passes message, correlation id string, tags and
 * the localised match categories to UserPolicyDialogPresented.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsSecurityDialogPresentedReceiver : INotificationHandler<SecurityDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsSecurityDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(SecurityDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Runs on the handler's own thread without IMarshalObject. Returns an already
            // completed task.
            _dialogAnalytics.UserPolicyDialogPresented(
                notification.SourceMessage.InfoPanel.Message,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Tags,
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory)
                );

            return Task.CompletedTask;
        }
    }
}
