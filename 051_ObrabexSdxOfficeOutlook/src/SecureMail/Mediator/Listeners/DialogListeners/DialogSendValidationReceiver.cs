/*
 * Handles a send validation response the same way as the confirm receiver: it marks the
 * correlation id as true in the display handler container, sends a DlpInteractionCompleteMessage,
 * and then sets WaitingForMessages.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogSendValidationReceiver : INotificationHandler<SendValidationResponse>
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        public DialogSendValidationReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
        }

        public Task Handle(SendValidationResponse notification, CancellationToken cancellationToken)
        {
            // Setting the flag before the signal means a waiter released by WaitingForMessages
            // already sees this correlation marked as validated.
            _displayHandlerContainer.Container[notification.CorrelationId] = true; 
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _displayHandlerContainer.WaitingForMessages.Set();

            return Task.CompletedTask;
        }
    }
}
