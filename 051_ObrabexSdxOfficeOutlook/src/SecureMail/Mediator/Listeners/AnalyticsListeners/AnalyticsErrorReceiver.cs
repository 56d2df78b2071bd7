namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    /// The analytics error receiver.
    /// </summary>
    internal sealed class AnalyticsErrorReceiver : INotificationHandler<ErrorResponse>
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
        /// Initializes a new instance of the <see cref="AnalyticsErrorReceiver"/> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        /// The dialog Analytics.
        /// </param>
        /// <param name="marshalObject">
        /// The marshal Object.
        /// </param>
        public AnalyticsErrorReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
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
        public Task Handle(ErrorResponse notification, CancellationToken cancellationToken)
        {
            // Reports an error response through DialogAccepted, as the confirm receiver does, so
            // both are counted under the same analytics call.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogAccepted, notification.SourceMessage.InfoPanel.Message);
            return Task.FromResult(true);
        }
    }
}
