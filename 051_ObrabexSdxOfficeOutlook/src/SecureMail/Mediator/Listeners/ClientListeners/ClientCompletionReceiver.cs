/*
 * Answers a DlpCompletedMessage request by storing its DemInfo as the Result of the handler
 * container entry for the message's correlation id. It then sends a DlpInteractionCompleteMessage
 * through the mediator, sets the container's WaitingForMessages signal and replies true.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.ClientListeners
{
    internal sealed class ClientCompletionReceiver : IRequestHandler<DlpCompletedMessage, bool>
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;

        public ClientCompletionReceiver(IMediator mediator, IHandlerContainer handlerContainer)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
        }

        public Task<bool> Handle(DlpCompletedMessage request, CancellationToken cancellationToken)
        {
            // There is no key check here, unlike in the Lft receivers, so an entry for this
            // correlation id must already be in the container.
            _handlerContainer.Container[request.CorrelationId].Result = request.DemInfo;

            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            
            // The signal is set only after the result is stored, so code that wakes on it finds
            // the result already in place.
            _handlerContainer.WaitingForMessages.Set();
            
            return Task.FromResult(true);
        }
    }
}
