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
    /// Listener for listening to General Display Messages
    /// </summary>
    public sealed class GeneralDisplayMessageListener : GeneralDisplayMessageReceiver
    {
        /// <summary>
        /// Provides the information dialog instance for generic messages.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="GeneralDisplayMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public GeneralDisplayMessageListener(
            IDialogLifetimeController dialogLifetimeController,
            IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which is very generic.
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(GeneralDisplayMessage request, CancellationToken cancellationToken)
        {
            // The analytics notice goes out before the dialog is shown. Its task is not awaited.
            _mediator.Publish(new GeneralDisplayDialogPresentedMessage(request), cancellationToken);
            
            // Generic messages are always shown as a confirmation dialog on the information
            // instance.
            _dialogLifetimeController.InformationInstance.AsConfirmation(request);

            // Always true, and it does not report which button was pressed.
            return Task.FromResult(true);
        }
    }
}
