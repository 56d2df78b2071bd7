namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics cancelled receiver.
    /// </summary>
    internal sealed class AnalyticsCancelledReceiver : INotificationHandler<DlpCancelledMessage>
    {
        /// <summary>
        /// The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsCancelledReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        public AnalyticsCancelledReceiver(IDialogAnalytics dialogAnalytics)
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
        public Task Handle(DlpCancelledMessage notification, CancellationToken cancellationToken)
        {
            // Falls back to the title when the message is null or empty, so an empty message still
            // yields an identifying text.
            _dialogAnalytics.UserPolicyDialogCancelled(
                !string.IsNullOrEmpty(notification.SourceMessage.InfoPanel.Message)
                    ? notification.SourceMessage.InfoPanel.Message
                    : notification.SourceMessage.InfoPanel.Title,
                notification.SourceMessage.CorrelationId.ToString(),
                notification.SourceMessage.Matches.Select(e => e.LocalisedCategory));
            return Task.FromResult(true);
        }
    }
}
