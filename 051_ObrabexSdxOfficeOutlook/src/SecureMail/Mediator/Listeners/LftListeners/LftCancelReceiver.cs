/*
 * Cancels the download process that the shared download container holds under the notification's
 * correlation id; an unknown id or a null entry is ignored, and the handler finishes
 * synchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners
{
    internal sealed class LftCancelReceiver : INotificationHandler<LftCancelMessage>
    {
        private readonly ILftDownloadContainer _downloadContainer;

        public LftCancelReceiver(ILftDownloadContainer downloadContainer)
        {
            _downloadContainer = downloadContainer;
        }

        public Task Handle(LftCancelMessage notification, CancellationToken cancellationToken)
        {
            // The key check keeps an unknown id away from the indexer, and the null-conditional
            // call skips an entry that is stored as null.
            if (_downloadContainer.Container.ContainsKey(notification.CorrelationId))
            {
                _downloadContainer.Container[notification.CorrelationId]?.Cancel();
            }
            
            return Task.CompletedTask;
        }
    }
}
