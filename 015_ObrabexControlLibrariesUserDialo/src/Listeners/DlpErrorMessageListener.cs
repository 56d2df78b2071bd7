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
    /// Listener for listening to DLP Error Messages
    /// </summary>
    public sealed class DlpErrorMessageListener : DlpErrorMessageReceiver
    {
        /// <summary>
        /// Provides the DLP dialog instance that error dialogs are shown on.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="DlpErrorMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public DlpErrorMessageListener(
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
        public override Task<bool> HandleMessage(DlpErrorMessage request, CancellationToken cancellationToken)
        {
            // The analytics notice goes out before the dialog is shown. Its task is not awaited.
            _mediator.Publish(new DlpErrorDialogPresentedMessage(request), cancellationToken);

            // Uses the DLP instance, unlike GeneralDisplayErrorMessageListener, which shows errors
            // on the information instance.
            _dialogLifetimeController.DlpInstance.AsError(request);

            // Always true, whatever the user does in the dialog.
            return Task.FromResult(true);
        }
    }
}
