namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The dialog error receiver.
    /// </summary>
    internal sealed class DialogErrorReceiver : INotificationHandler<ErrorResponse>
    {
        /// <summary>
        /// The mediator.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// The handler continer.
        /// </summary>
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogErrorReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="displayHandlerContainer">
        /// The display handler container.
        /// </param>
        public DialogErrorReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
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
            // Marks this correlation id as finished in the display container before the waiter is
            // released, so whatever resumes after the signal already sees the entry set to true.
            _displayHandlerContainer.Container[notification.CorrelationId] = true;

            // The send is not awaited, so the completion request is only started here; failures
            // from it do not surface through this handler's returned task.
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            // Releases whatever is blocked on WaitingForMessages. Signalling before the container
            // entry is written would let the waiter read stale state.
            _displayHandlerContainer.WaitingForMessages.Set();

            return Task.FromResult(true);
        }
    }
}
