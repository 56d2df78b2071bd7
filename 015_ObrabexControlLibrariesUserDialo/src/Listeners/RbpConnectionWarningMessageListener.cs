/*
 * Handles an RbpConnectionWarningMessage by publishing a notification that the warning dialog is
 * presented, then showing the warning in the controller's DLP dialog.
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

    public sealed class RbpConnectionWarningMessageListener : RbpConnectionWarningMessageReceiver
    {
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IMediator _mediator;

        public RbpConnectionWarningMessageListener(IDialogLifetimeController dialogLifetimeController, IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        public override Task<bool> HandleMessage(RbpConnectionWarningMessage request, CancellationToken cancellationToken)
        {
            // Fire and forget
            _mediator.Publish(new RbpConnectionWarningDialogPresentedMessage(request), cancellationToken);

            // Uses the same DLP dialog instance as the DLP listeners. DialogLifetimeController
            // reuses an existing dialog, so if one is already open the warning is set up on that
            // instance rather than on a new one.
            _dialogLifetimeController.DlpInstance.AsRbpConnectionWarning(request);

            // Always true.
            return Task.FromResult(true);
        }
    }
}
