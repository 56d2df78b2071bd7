namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics question dialog presented receiver.
    /// </summary>
    internal sealed class AnalyticsQuestionDialogPresentedReceiver : INotificationHandler<QuestionDialogPresentedMessage>
    {
        /// <summary>
        /// The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsQuestionDialogPresentedReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        public AnalyticsQuestionDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
        {
            _dialogAnalytics = dialogAnalytics;
        }

        /// <summary>
        /// Handles the passed notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The notification response.
        /// </returns>
        public Task Handle(QuestionDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // The message is reported with no title fallback.
            _dialogAnalytics.UserPolicyDialogPresented(
                notification.SourceMessage.InfoPanel.Message,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Tags,
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory));
            return Task.CompletedTask;
        }
    }
}
