/*
 * Records that a tag-request dialog was presented. It passes message, correlation id string, tags
 * and the localised match categories to UserPolicyDialogPresented.
 */
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    internal sealed class AnalyticsTagRequestDialogPresentedReceiver : INotificationHandler<TagRequestDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsTagRequestDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(TagRequestDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Same arguments as the security and connection-warning presented handlers. It is
            // invoked directly, and an already completed task is returned.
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
