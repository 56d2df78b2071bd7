using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Listeners
{
    /// <summary>
    /// Listener for listening to LFT completion messages
    /// </summary>
    internal sealed class LftDownloadCompletedMessageListener : LftDownloadCompletedMessageReceiver
    {
        /// <summary>
        /// Provides the shared information dialog instance that completion dialogs are shown on.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;

        /// <summary>
        /// Constructs a new <see cref="LftDownloadCompletedMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        public LftDownloadCompletedMessageListener(IDialogLifetimeController dialogLifetimeController)
        {
            _dialogLifetimeController = dialogLifetimeController;
        }

        /// <summary>
        /// Handles the message and creates a blocking dialog to cofirm the file has been completed or can be opened
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task HandleMessage(LftDownloadCompletedMessage request, CancellationToken cancellationToken)
        {
            // Shows the completed dialog and returns at once. The returned task does not wait for
            // the user to respond. No analytics notice is published here.
            _dialogLifetimeController.InformationInstance.AsLftCompleted(request);

            return Task.CompletedTask;
        }
    }
}
