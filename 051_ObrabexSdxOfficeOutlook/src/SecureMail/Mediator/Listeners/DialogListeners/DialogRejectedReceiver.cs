namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

    using MediatR;

    /// <summary>
    /// The dialog rejected receiver.
    /// </summary>
    internal sealed class DialogRejectedReceiver : INotificationHandler<RejectResponse>
    {
        /// <summary>
        /// The mediator.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// The collection of waiting handles.
        /// </summary>
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogRejectedReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="displayHandlerContainer">
        /// The display handler container.
        /// </param>
        public DialogRejectedReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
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
        public Task Handle(RejectResponse notification, CancellationToken cancellationToken)
        {
            // Ends the interaction without resuming the DLP start message. The send is not
            // awaited.
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            // Releases the waiter. Unlike the error path, no container entry is marked, so a
            // waiter that checks the container sees this correlation id as not set.
            _displayHandlerContainer.WaitingForMessages.Set();

            return Task.FromResult(true);
        }
    }
}
