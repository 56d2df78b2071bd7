using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers
{
    /// <summary>
    /// Base for handlers of the LftDownloadMessage notification. MediatR calls Handle, which forwards to HandleMessage.
    /// </summary>
    public abstract class LftDownloadMessageReceiver
        : INotificationHandler<LftDownloadMessage>
    {
        public abstract Task HandleMessage(LftDownloadMessage notification, CancellationToken cancellationToken);

        public Task Handle(LftDownloadMessage notification, CancellationToken cancellationToken)
        {
            return HandleMessage(notification, cancellationToken);
        }
    }
}
