/*
 * Resumes the download process stored under the notification's correlation id in the shared
 * download container; if the id is not present, or its process is null, the notification is
 * ignored and the handler returns a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Lft;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners
{
    internal sealed class LftResumeReceiver : INotificationHandler<LftResumeMessage>
    {
        private readonly ILftDownloadContainer _downloadContainer;

        public LftResumeReceiver(ILftDownloadContainer downloadContainer)
        {
            _downloadContainer = downloadContainer;
        }

        public Task Handle(LftResumeMessage notification, CancellationToken cancellationToken)
        {
            // The key check together with the null-conditional call makes a resume for an unknown
            // or empty entry do nothing.
            if (_downloadContainer.Container.ContainsKey(notification.CorrelationId))
            {
                _downloadContainer.Container[notification.CorrelationId]?.Resume();
            }
            
            return Task.CompletedTask;
        }
    }
}
