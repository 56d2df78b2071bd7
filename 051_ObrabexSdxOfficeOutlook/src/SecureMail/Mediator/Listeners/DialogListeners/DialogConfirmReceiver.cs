/*
 * Handles a confirm response from the user dialog: it marks the response's correlation id as true
 * in the display handler container, sends a DlpInteractionCompleteMessage, and then sets
 * WaitingForMessages.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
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
            // The flag is written before the signal is set, so a waiter released by it already
            // sees this correlation confirmed.
            _displayHandlerContainer.Container[notification.CorrelationId] = true; 
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _displayHandlerContainer.WaitingForMessages.Set();

            return Task.FromResult(true);
        }
    }
}
