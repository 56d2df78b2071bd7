/*
 * An abstract MediatR handler for RbpConnectionWarningMessage. Subclasses supply HandleMessage,
 * and Handle passes the request and cancellation token straight through, returning that task's
 * bool.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    public abstract class
        RbpConnectionWarningMessageReceiver : IRequestHandler<RbpConnectionWarningMessage, bool>
    {
        public abstract Task<bool> HandleMessage(RbpConnectionWarningMessage request,
            CancellationToken cancellationToken);

        /// <summary>
        /// Not virtual, so subclasses put their logic in HandleMessage rather than overriding this
        /// method.
        /// </summary>
        public Task<bool> Handle(RbpConnectionWarningMessage request, CancellationToken cancellationToken)
        {
            return HandleMessage(request, cancellationToken);
        }
    }
}
