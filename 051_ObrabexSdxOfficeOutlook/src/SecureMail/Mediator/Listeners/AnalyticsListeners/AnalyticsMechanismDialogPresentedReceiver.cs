namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics mechanism dialog presented receiver.
    /// </summary>
    internal sealed class AnalyticsMechanismDialogPresentedReceiver : INotificationHandler<MechanismDialogPresentedMessage>
    {
        /// <summary>
        /// The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsMechanismDialogPresentedReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        public AnalyticsMechanismDialogPresentedReceiver(IDialogAnalytics dialogAnalytics)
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
        public Task Handle(MechanismDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Uses the title when the message is null or empty, as the cancelled receiver does.
            _dialogAnalytics.UserPolicyDialogPresented(
                !string.IsNullOrEmpty(notification.SourceMessage.InfoPanel.Message)
                    ? notification.SourceMessage.InfoPanel.Message
                    : notification.SourceMessage.InfoPanel.Title,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Tags,
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory));

            return Task.CompletedTask;
        }
    }
}
