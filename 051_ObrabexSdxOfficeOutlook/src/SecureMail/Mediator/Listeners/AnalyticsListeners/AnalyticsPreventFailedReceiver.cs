namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;
    using Obrabex.Sdx.Office.Outlook.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics prevent failed receiver.
    /// </summary>
    internal sealed class AnalyticsPreventFailedReceiver : INotificationHandler<RbpConnectionWarningResponse>
    {
        /// <summary>
        /// The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// The suppression state.
        /// </summary>
        private readonly ISuppressionState _suppressionState;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsPreventFailedReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        /// <param name="suppressionState">
        /// The suppression state.
        /// </param>
        public AnalyticsPreventFailedReceiver(IDialogAnalytics dialogAnalytics, ISuppressionState suppressionState)
        {
            _dialogAnalytics = dialogAnalytics;
            _suppressionState = suppressionState;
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
        public Task Handle(RbpConnectionWarningResponse notification, CancellationToken cancellationToken)
        {
            // Whether this reads the state before or after DialogSuppressionSelectedReceiver
            // updates it depends on the order in which the handlers for this notification run,
            // which this code does not fix.
            _dialogAnalytics.SendAnalyticDialogSuppressionState(_suppressionState.State.ToString());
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
