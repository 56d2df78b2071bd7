/*
 * Reacts to a DLP cancellation by sending a DlpInteractionCompleteMessage through the mediator and
 * then setting the handler container's WaitingForMessages signal to release whatever waits on it.
 * Unlike the confirm and send-validation receivers, it records nothing for the correlation.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogCancelledReceiver : INotificationHandler<DlpCancelledMessage>
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;

        public DialogCancelledReceiver(IMediator mediator, IHandlerContainer handlerContainer)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
        }

        public Task Handle(DlpCancelledMessage request, CancellationToken cancellationToken)
        {
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _handlerContainer.WaitingForMessages.Set();

            return Task.FromResult(false);
        }
    }
}
