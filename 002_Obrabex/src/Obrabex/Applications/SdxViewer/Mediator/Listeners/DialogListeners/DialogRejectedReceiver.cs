using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.Applications.SdxViewer.Mediator.Listeners.DialogListeners
{
    /// <summary>
    /// Receives rejected response event when operation is rejected
    /// </summary>
    internal sealed class DialogRejectedReceiver : INotificationHandler<RejectResponse>
    {
        /// <summary>
        /// Order matters in Handle: the completion message is sent first, then the waiting thread
        /// is released.
        /// </summary>
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="mediator">Mediator instance</param>
        /// <param name="displayHandlerContainer">DisplayHandlerContainer instance</param>
        public DialogRejectedReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
        }

        /// <summary>
        /// Handler function for listeners
        /// </summary>
        /// <param name="notification">Received rejected message</param>
        /// <param name="cancellationToken">CancellationToken instance</param>
        /// <returns>A task object</returns>
        public Task Handle(RejectResponse notification, CancellationToken cancellationToken)
        {
            // The returned task is not awaited, so the send may still be running when the event
            // below is set.
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            // Releases any thread blocked on WaitingForMessages so dialog processing can resume
            // after the rejection.
            _displayHandlerContainer.WaitingForMessages.Set();
            return Task.FromResult(true);
        }
    }
}
