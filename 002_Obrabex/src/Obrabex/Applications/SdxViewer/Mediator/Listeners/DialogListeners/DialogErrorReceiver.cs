/*
 * Handles an ErrorResponse the same way as a confirm: it marks the correlation id true and sends a
 * DlpInteractionCompleteMessage. It sets the shared event last, which releases the coordinator
 * waiting in ShowError or ShowWarning. A waiting ShowWarning whose id arrives here therefore
 * returns true.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.Applications.SdxViewer.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogErrorReceiver : INotificationHandler<ErrorResponse>
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        public DialogErrorReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
        }

        public Task Handle(ErrorResponse notification, CancellationToken cancellationToken)
        {
            _displayHandlerContainer.Container[notification.CorrelationId] = true;
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _displayHandlerContainer.WaitingForMessages.Set();
            return Task.FromResult(true);
        }
    }
}
