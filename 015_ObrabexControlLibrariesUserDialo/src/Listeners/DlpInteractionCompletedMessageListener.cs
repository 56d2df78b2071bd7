using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Listeners
{
    /// <summary>
    ///  Listener for listening to Interaction Complete messages
    /// </summary>
    internal class DlpInteractionCompletedMessageListener : DlpInteractionCompletedMessageReceiver, IDlpMessageListener
    {
        /// <summary>
        /// Provides the controller that is closed when the DLP interaction finishes.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;

        /// <summary>
        /// Constructs a new <see cref="DlpInteractionCompletedMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        public DlpInteractionCompletedMessageListener(IDialogLifetimeController dialogLifetimeController)
        {
            // Needs no mediator, because closing a dialog publishes no analytics notice.
            _dialogLifetimeController = dialogLifetimeController;
        }

        /// <summary>
        /// Handles the message and closes any active dlp dialogs
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when closed</returns>
        public override Task<bool> HandleMessage(
            DlpInteractionCompleteMessage request, 
            CancellationToken cancellationToken)
        {
            // Closes the controller's dialogs when the DLP interaction completes. The message
            // contents are not read.
            _dialogLifetimeController.Close(true);

            // Always returns true once the close call has returned.
            return Task.FromResult(true);
        }
    }
}
