/*
 * An abstract MediatR handler for SendValidationMessage. Subclasses implement HandleMessage, and
 * Handle forwards each request and its token there, returning the resulting task.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    public abstract class SendValidationMessageReceiver
        : IRequestHandler<SendValidationMessage, bool>
    {
        public abstract Task<bool> HandleMessage(SendValidationMessage request, CancellationToken cancellationToken);
        /// <summary>
        /// Not virtual; any result or exception comes from the subclass's HandleMessage.
        /// </summary>
        public Task<bool> Handle(SendValidationMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
