namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics message restrictions receiver.
    /// </summary>
    internal sealed class AnalyticsMessageRestrictionsReceiver : INotificationHandler<MessageRestrictionsResponse>
    {
        /// <summary>
        /// The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// The marshal object.
        /// </summary>
        private readonly IMarshalObject _marshalObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsMessageRestrictionsReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        /// <param name="marshalObject">
        /// The marshal Object.
        /// </param>
        public AnalyticsMessageRestrictionsReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
        {
            _dialogAnalytics = dialogAnalytics;
            _marshalObject = marshalObject;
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
        public Task Handle(MessageRestrictionsResponse notification, CancellationToken cancellationToken)
        {
            // Restriction responses are recorded as accepted dialogs.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogAccepted, notification.SourceMessage.InfoPanel.Message);
            return Task.CompletedTask;
        }
    }
}
