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
    /// Listener for listening to DLP Security messages
    /// </summary>
    public sealed class DlpSecurityMessageListener : DlpSecurityMessageReceiver, IDlpMessageListener
    {
        /// <summary>
        /// Provides the DLP dialog instance that all three security layouts are shown on.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="DlpSecurityMessageListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public DlpSecurityMessageListener(IDialogLifetimeController dialogLifetimeController,
            IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which will be blocking regardless of blue bar or button replacement.
        /// Based on the message configuration either a drop or down or matches will be displayed
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(DlpSecurityMessage request, CancellationToken cancellationToken)
        {
            // The notice is published once, before the layout is chosen, so every layout sends the
            // same notice.
            _mediator.Publish(new SecurityDialogPresentedMessage(request), cancellationToken);

            // Both flags set gives the combined view. The order of these checks matters, because
            // ShowDropDown alone would otherwise match first.
            if (request.ShowDropDown && request.ShowMatches)
            {
                _dialogLifetimeController.DlpInstance.AsClassificationAndMatches(request);
            }
            else if (request.ShowDropDown)
            {
                // A drop down without matches gives a classification choice only. The builders set
                // ShowDropDown only when at least one item was given.
                _dialogLifetimeController.DlpInstance.AsClassificationSelection(request);
            }
            else
            {
                // Every other case, including both flags false, falls back to the matches
                // confirmation, so a dialog is always shown.
                _dialogLifetimeController.DlpInstance.AsMatchesConfirmation(request);
            }
            return Task.FromResult(true);
        }
    }
}
