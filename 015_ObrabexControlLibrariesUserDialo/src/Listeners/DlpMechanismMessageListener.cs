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
    /// Listener for listening to DLP mechanism messages
    /// </summary>
    internal class DlpMechanismMessageListener : DlpMechanismMessageReceiver, IDlpMessageListener
    {
        /// <summary>
        /// Provides the DLP dialog instance for the mechanism choice.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="DlpMechanismMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public DlpMechanismMessageListener(
            IDialogLifetimeController dialogLifetimeController,
            IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which removes the dlp mechanism choice
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(DlpMechanismMessage request, CancellationToken cancellationToken)
        {
            // The notice is published before the dialog is shown, and its task is not awaited.
            _mediator.Publish(new MechanismDialogPresentedMessage(request), cancellationToken);

            // Opens the mechanism selection on the DLP instance. The handler returns without
            // waiting for the choice.
            _dialogLifetimeController.DlpInstance.AsMechanismSelection(request);

            // Always true, and it does not carry the chosen mechanism.
            return Task.FromResult(true);
        }
    }
}
