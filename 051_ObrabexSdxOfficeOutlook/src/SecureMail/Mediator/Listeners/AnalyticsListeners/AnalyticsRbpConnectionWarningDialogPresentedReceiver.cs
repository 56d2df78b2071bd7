/*
 * Records that the risk-based-protection connection warning dialog was presented. It sends the
 * info-panel message, correlation id, tags and the localised categories of the matches to
 * UserPolicyDialogPresented.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    public sealed class AnalyticsRbpConnectionWarningDialogPresentedReceiver : INotificationHandler<RbpConnectionWarningDialogPresentedMessage>
    {
        private readonly IDialogAnalytics _dialogAnalytics;

        public AnalyticsRbpConnectionWarningDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        public Task Handle(RbpConnectionWarningDialogPresentedMessage notification, CancellationToken cancellationToken)
        {

            // Called directly on the handler's thread. The category sequence is lazy and is
            // enumerated only by the receiver.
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
