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
    /// Listener for listening to General Display Error Messages
    /// </summary>
    public sealed class GeneralDisplayErrorMessageListener : GeneralDisplayErrorMessageReceiver
    {
        /// <summary>
        /// Provides the information dialog instance used for general errors.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="GeneralDisplayErrorMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public GeneralDisplayErrorMessageListener(
            IDialogLifetimeController dialogLifetimeController,
            IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which displays an error and potentially a blue bar
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(
            GeneralDisplayErrorMessage request, 
            CancellationToken cancellationToken)
        {
            // The notice is published first. The returned task is not awaited, so subscribers may
            // still be running when the dialog opens.
            _mediator.Publish(new GeneralDisplayErrorDialogPresentedMessage(request), cancellationToken);

            // Shown on the information instance. DLP errors go through DlpErrorMessageListener and
            // the DLP instance instead.
            _dialogLifetimeController.InformationInstance.AsError(request);

            // Always true, and it carries no result from the dialog.
            return Task.FromResult(true);
        }
    }
}
