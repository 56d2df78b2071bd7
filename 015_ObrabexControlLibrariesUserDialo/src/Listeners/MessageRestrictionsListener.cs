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
    /// Listener for listening to Message Restrictions messages
    /// </summary>
    public sealed class MessageRestrictionsListener : MessageRestrictionsReceiver
    {
        /// <summary>
        /// Provides the dialog instance the restrictions dialog is shown on.
        /// </summary>
        private readonly IDialogLifetimeController _dialogLifetimeController;
        /// <summary>
        /// Used only to publish the analytics notice.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Constructs a new <see cref="MessageRestrictionsListener"/>
        /// </summary>
        /// <param name="dialogLifetimeController">Lifetime controller</param>
        /// <param name="mediator">Mediator instance</param>
        public MessageRestrictionsListener(IDialogLifetimeController dialogLifetimeController,
        IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        /// <summary>
        /// Handles the message and creates a dialog which is used to configure email restrictions
        /// </summary>
        /// <param name="request">The message used to configure the dialog</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns><see cref="Task"/> when opened</returns>
        public override Task<bool> HandleMessage(
            MessageRestrictionsMessage request, 
            CancellationToken cancellationToken)
        {
            // The notice is published before the dialog opens, and its task is not awaited here.
            _mediator.Publish(new MessageRestrictionsDialogPresentedMessage(request), cancellationToken);

            // Opens the restrictions dialog on the information instance. The handler returns
            // without waiting for the user's input.
            _dialogLifetimeController.InformationInstance.AsMessageRestriction(request);

            // Always true, and it carries no restriction values back to the caller.
            return Task.FromResult(true);
        }
    }
}
