using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the LftErrorMessage notification. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class LftErrorMessageReceiver
        : INotificationHandler<LftErrorMessage>
    {
        public abstract Task HandleMessage(LftErrorMessage notification, CancellationToken cancellationToken);

        public Task Handle(LftErrorMessage notification, CancellationToken cancellationToken)
        {
            return HandleMessage(notification, cancellationToken);
        }
    }
}
