/*
 * Handles a ConfirmResponse by marking its correlation id as confirmed and sending a
 * DlpInteractionCompleteMessage. Only then does it set the shared event, so the waiting
 * coordinator reads the flag after it has been written. The dictionary indexer adds the id when it
 * was not seeded beforehand, as happens for error dialogs.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.Applications.SdxViewer.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogConfirmReceiver : INotificationHandler<ConfirmResponse>
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        public DialogConfirmReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
        }

        public Task Handle(ConfirmResponse notification, CancellationToken cancellationToken)
        {
            _displayHandlerContainer.Container[notification.CorrelationId] = true;
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _displayHandlerContainer.WaitingForMessages.Set();
            return Task.FromResult(true);
        }
    }
}
