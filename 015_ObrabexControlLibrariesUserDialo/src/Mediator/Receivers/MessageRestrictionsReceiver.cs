/*
 * An abstract MediatR handler for MessageRestrictionsMessage. Subclasses implement HandleMessage,
 * and the Handle method that MediatR calls forwards the request and token to it unchanged,
 * returning its task.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    public abstract class MessageRestrictionsReceiver
        : IRequestHandler<MessageRestrictionsMessage, bool>
    {
        public abstract Task<bool> HandleMessage(MessageRestrictionsMessage request, CancellationToken cancellationToken);
        /// <summary>
        /// Not virtual, so subclasses cannot override it; the bool result comes entirely from
        /// HandleMessage.
        /// </summary>
        public Task<bool> Handle(MessageRestrictionsMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
