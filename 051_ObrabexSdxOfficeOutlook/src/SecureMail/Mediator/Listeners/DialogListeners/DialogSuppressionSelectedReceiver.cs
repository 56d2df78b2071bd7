namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;

    using MediatR;

    /// <summary>
    /// The dialog suppression selected receiver.
    /// </summary>
    internal sealed class DialogSuppressionSelectedReceiver : INotificationHandler<RbpConnectionWarningResponse>
    {
        /// <summary>
        /// The suppression state.
        /// </summary>
        private readonly ISuppressionState _suppressionState;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogSuppressionSelectedReceiver"/> class.
        /// </summary>
        /// <param name="suppressionState">
        /// The suppression state.
        /// </param>
        public DialogSuppressionSelectedReceiver(ISuppressionState suppressionState)
        {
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
            // When the user did not choose to suppress, the state stays unchanged.
            if (notification.ShouldSuppressRbp)
            {
                // Two-step escalation: NotSuppressed becomes LocalSuppressed, and any other state
                // becomes AllSuppressed. For example, LocalSuppressed followed by a second
                // suppress becomes AllSuppressed.
                _suppressionState.State = _suppressionState.State == SuppressionMode.NotSuppressed ? SuppressionMode.LocalSuppressed : SuppressionMode.AllSuppressed;
            }

            return Task.CompletedTask;
        }
    }
}
