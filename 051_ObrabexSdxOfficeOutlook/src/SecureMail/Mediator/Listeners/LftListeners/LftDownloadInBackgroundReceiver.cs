/*
 * Calls StopMessages on the download process registered under the notification's correlation id.
 * The download keeps going, but its messages stop, so LftStartReceiver skips its completion emit;
 * unknown ids and null entries are ignored.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners
{
    internal sealed class LftDownloadInBackgroundReceiver : INotificationHandler<LftDownloadInBackgroundMessage>
    {
        private readonly ILftDownloadContainer _downloadContainer;

        public LftDownloadInBackgroundReceiver(ILftDownloadContainer downloadContainer)
        {
            _downloadContainer = downloadContainer;
        }

        public Task Handle(LftDownloadInBackgroundMessage notification, CancellationToken cancellationToken)
        {
            // The lookup is guarded the same way as in the cancel, pause and resume receivers: a
            // missing key or a null process is ignored.
            if (_downloadContainer.Container.ContainsKey(notification.CorrelationId))
            {
                _downloadContainer.Container[notification.CorrelationId]?.StopMessages();
            }

            return Task.CompletedTask;
        }
    }
}
