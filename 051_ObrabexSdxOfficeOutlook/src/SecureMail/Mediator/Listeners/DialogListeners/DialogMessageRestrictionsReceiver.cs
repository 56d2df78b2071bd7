/*
 * Copies the validity window from a message restrictions response onto the display handler
 * container's wrapper, then sends a DlpInteractionCompleteMessage and sets WaitingForMessages to
 * release the waiter.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Libraries.Core;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    internal sealed class DialogMessageRestrictionsReceiver : INotificationHandler<MessageRestrictionsResponse>
    {
        private readonly IMediator _mediator;
        private readonly IDisplayHandlerContainer _displayHandlerContainer;

        public DialogMessageRestrictionsReceiver(IMediator mediator, IDisplayHandlerContainer displayHandlerContainer)
        {
            _mediator = mediator;
            _displayHandlerContainer = displayHandlerContainer;
        }
        
        public Task Handle(MessageRestrictionsResponse notification, CancellationToken cancellationToken)
        {
            // With no wrapper the NotBeforeUtc and NotAfterUtc values are dropped, but the
            // completion message is still sent and the waiter is still released.
            if (_displayHandlerContainer.Wrapper != null)
            {
                _displayHandlerContainer.Wrapper.NotBeforeUtc = notification.NotBeforeUtc;
                _displayHandlerContainer.Wrapper.NotAfterUtc = notification.NotAfterUtc;
            }
            
            _mediator.Send(new DlpInteractionCompleteMessage(), cancellationToken);
            _displayHandlerContainer.WaitingForMessages.Set();

            return Task.CompletedTask;
        }
    }
}
