using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the LftDownloadCompletedMessage notification. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class LftDownloadCompletedMessageReceiver
        : INotificationHandler<LftDownloadCompletedMessage>
    {
        public abstract Task HandleMessage(LftDownloadCompletedMessage notification, CancellationToken cancellationToken);

        public Task Handle(LftDownloadCompletedMessage notification, CancellationToken cancellationToken)
        {
            return HandleMessage(notification, cancellationToken);
        }
    }
}
