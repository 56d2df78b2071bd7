/*
 * Handles a DlpTagRequestMessage by publishing a notification that the tag request dialog is
 * presented, then showing the shared DLP dialog either as a tag selection or as a matches
 * confirmation.
 */
namespace Obrabex.ControlLibraries.UserDialogs.Listeners
{
    using System.Threading;
    using System.Threading.Tasks;
    using Obrabex.ControlLibraries.UserDialogs.Factories;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages.Analytics;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Receivers;
    using MediatR;

    public sealed class DlpTagRequestMessageListener : DlpTagRequestMessageReceiver, IDlpMessageListener
    {
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IMediator _mediator;


        public DlpTagRequestMessageListener(IDialogLifetimeController dialogLifetimeController, IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        public override Task<bool> HandleMessage(DlpTagRequestMessage request, CancellationToken cancellationToken)
        {
            // Fire and forget
            _mediator.Publish(new TagRequestDialogPresentedMessage(request), cancellationToken);

            // When ShowDropDown is true the tag drop-down is shown; when false only the matches to
            // confirm are shown. The notification is published before either branch, and this
            // method does not wait for its handlers.
            if (request.ShowDropDown)
            {
                _dialogLifetimeController.DlpInstance.AsTagsSelection(request);
            }
            else
            {
                _dialogLifetimeController.DlpInstance.AsMatchesConfirmation(request);
            }

            // The result is true in both branches.
            return Task.FromResult(true);
        }
    }
}
