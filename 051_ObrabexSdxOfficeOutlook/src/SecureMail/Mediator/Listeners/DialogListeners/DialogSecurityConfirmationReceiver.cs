/*
 * Treats a security confirmation response as the end of the dialog interaction: it sends a
 * DlpInteractionCompleteMessage and sets the handler container's WaitingForMessages signal. The
 * response's contents and correlation id are not read, so nothing from it is recorded.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogSecurityConfirmationReceiver : INotificationHandler<SecurityConfirmationResponse>
    {
        private readonly IMediator _mediator;
        private readonly IHandlerContainer _handlerContainer;

        public DialogSecurityConfirmationReceiver(IMediator mediator, IHandlerContainer handlerContainer)
        {
            _mediator = mediator;
            _handlerContainer = handlerContainer;
        }

        public Task Handle(SecurityConfirmationResponse request, CancellationToken cancellationToken)
        {
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _handlerContainer.WaitingForMessages.Set();

            return Task.FromResult(false);
        }
    }
}
