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
    /// Listener for listening to DLP Information messages
    /// </summary>
    internal class DlpInformationMessageListener : DlpInformationMessageReceiver
    {
        /// <summary>
        /// Provides the DLP dialog instance used for information dialogs.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IMediator _mediator;

        /// <summary>
        /// Receives its dependencies through the constructor. The mediator is used only for the
        /// analytics notice.
        /// </summary>
        public DlpInformationMessageListener(
            IDialogLifetimeController dialogLifetimeController,
            IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which simpley informs the user, with an optional hyperlink to continue
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(DlpInformationMessage request, CancellationToken cancellationToken)
        {
            // Published before the dialog opens. The returned task is not awaited.
            _mediator.Publish(new DlpInformationDialogPresentedMessage(request), cancellationToken);

            // Shown on the DLP instance, not the information instance.
            _dialogLifetimeController.DlpInstance.AsInformation(request);

            // Always true, whatever the user does.
            return Task.FromResult(true);
        }
    }
}
