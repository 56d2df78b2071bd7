namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.AnalyticsListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
    using Obrabex.Sdx.Office.Outlook.Analytic.Dialogs;

    using MediatR;

    /// <summary>
    ///     The analytics general display dialog presented receiver.
    /// </summary>
    public sealed class AnalyticsGeneralDisplayDialogPresentedReceiver : INotificationHandler<GeneralDisplayDialogPresentedMessage>
    {
        /// <summary>
        ///     The dialog analytics.
        /// </summary>
        private readonly IDialogAnalytics _dialogAnalytics;

        /// <summary>
        /// The marshal object.
        /// </summary>
        private readonly IMarshalObject _marshalObject;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AnalyticsGeneralDisplayDialogPresentedReceiver" /> class.
        /// </summary>
        /// <param name="dialogAnalytics">
        ///     The dialog Analytics.
        /// </param>
        /// <param name="marshalObject">
        ///     The marshal object.
        /// </param>
        public AnalyticsGeneralDisplayDialogPresentedReceiver(IDialogAnalytics dialogAnalytics, IMarshalObject marshalObject)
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
        public Task Handle(GeneralDisplayDialogPresentedMessage notification, CancellationToken cancellationToken)
        {
            // Marshalled to the main thread, like the accepted reports. The other presented
            // receivers call analytics directly on the current thread.
            _marshalObject.RunOnMainThread(_dialogAnalytics.DialogPresented, notification.SourceMessage.InfoPanel.Message);

            return Task.CompletedTask;
        }
    }
}
