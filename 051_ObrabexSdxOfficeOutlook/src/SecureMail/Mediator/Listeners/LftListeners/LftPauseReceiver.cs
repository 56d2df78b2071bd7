/*
 * Pauses the download process stored under the notification's correlation id in the shared
 * download container; if that id has no entry, or its entry is null, nothing happens, and the
 * returned task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners
{
    internal sealed class LftPauseReceiver : INotificationHandler<LftPauseMessage>
    {
        private readonly ILftDownloadContainer _downloadContainer;

        public LftPauseReceiver(ILftDownloadContainer downloadContainer)
        {
            _downloadContainer = downloadContainer;
        }

        public Task Handle(LftPauseMessage notification, CancellationToken cancellationToken)
        {
            // Checking the key first means that a pause for an id that was never started is
            // ignored rather than reaching the indexer.
            if (_downloadContainer.Container.ContainsKey(notification.CorrelationId))
            {
                _downloadContainer.Container[notification.CorrelationId]?.Pause();
            }
            
            return Task.CompletedTask;
        }
    }
}
