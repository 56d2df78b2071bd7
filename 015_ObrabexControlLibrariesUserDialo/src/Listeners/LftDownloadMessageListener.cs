using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Listeners
{
    /// <summary>
    /// Listener for listening to LFT messages
    /// </summary>
    internal sealed class LftDownloadMessageListener : LftDownloadMessageReceiver
    {
        private readonly IDialogLifetimeController _dialogLifetimeController;

        /// <summary>
        /// Constructs a new <see cref="LftDownloadMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        public LftDownloadMessageListener(IDialogLifetimeController dialogLifetimeController)
        {
            _dialogLifetimeController = dialogLifetimeController;
        }

        /// <summary>
        /// Handles the message and creates a dialog with progress, status, and cancel reporting
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task HandleMessage(LftDownloadMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // Update selects between opening a new progress dialog and refreshing the one already
            // shown.
            if (!request.Update)
            {
                // This is the first message for a download, so a new progress dialog is created.
                _dialogLifetimeController.InformationInstance.AsLftDownload(request);                
            }
            else
            {
                // Later messages with Update set refresh the existing dialog instead of opening
                // another.
                _dialogLifetimeController.InformationInstance.UpdateLftDownload(request);
            }

            // The task completes when the call returns, not when the download or the dialog
            // finishes.
            return Task.CompletedTask;
        }
    }
}
