using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.ControlLibraries.UserDialogs.Listeners
{
    /// <summary>
    /// Listener for listening to Send Validation messages
    /// </summary>
    public sealed class SendValidationMessageListener : SendValidationMessageReceiver
    {
        /// <summary>
        /// Provides the dialog instance used for the validation dialog.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="SendValidationMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public SendValidationMessageListener(IDialogLifetimeController dialogLifetimeController, IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which is used to determine whether a missing or rogue user was intentional
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(SendValidationMessage request, CancellationToken cancellationToken)
        {
            // The analytics notice is published before the dialog is shown. Its task is not
            // awaited, so the handler does not wait for the subscribers.
            _mediator.Publish(new SendValidationDialogPresentedMessage(request),cancellationToken);

            // Shown on the information dialog instance, not the DLP one.
            _dialogLifetimeController.InformationInstance.AsMessageValidation(request);

            // Always returns true. The result does not carry the user's choice.
            return Task.FromResult(true);
        }
    }
}
