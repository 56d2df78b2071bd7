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
    internal sealed class LftErrorMessageListener : LftErrorMessageReceiver
    {
        /// <summary>
        /// Provides the information dialog instance that errors are shown on.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;

        /// <summary>
        /// Constructs a new <see cref="LftErrorMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        public LftErrorMessageListener(IDialogLifetimeController dialogLifetimeController)
        {
            _dialogLifetimeController = dialogLifetimeController;
        }

        /// <summary>
        /// Handles the message and creates a dialog which is used to show LFT exceptions
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task HandleMessage(LftErrorMessage request, CancellationToken cancellationToken)
        {
            // Shows the error on the information dialog. Unlike the general error listener, no
            // analytics notice is published.
            _dialogLifetimeController.InformationInstance.AsLftError(request);

            // The returned result is always true, whatever the dialog does.
            return Task.FromResult(true);
        }
    }
}
