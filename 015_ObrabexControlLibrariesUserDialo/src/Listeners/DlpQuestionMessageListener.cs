/*
 * Handles a DlpQuestionMessage by publishing a notification that the question dialog is presented,
 * then setting up the shared DLP dialog as a question, with or without the list of matches.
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

    internal class DlpQuestionMessageListener : DlpQuestionMessageReceiver, IDlpMessageListener
    {
        private readonly IDialogLifetimeController _dialogLifetimeController;
        private readonly IMediator _mediator;


        public DlpQuestionMessageListener(IDialogLifetimeController dialogLifetimeController, IMediator mediator)
        {
            _dialogLifetimeController = dialogLifetimeController;
            _mediator = mediator;
        }

        public override Task<bool> HandleMessage(DlpQuestionMessage request, CancellationToken cancellationToken)
        {
            // Fire and forget
            _mediator.Publish(new QuestionDialogPresentedMessage(request), cancellationToken);

            // ShowMatches picks the question-with-matches layout; otherwise the plain
            // question-and-answer layout is used. Both go to the controller's DLP dialog, which
            // DialogLifetimeController creates on first use and then reuses.
            if (request.ShowMatches)
            {
                _dialogLifetimeController.DlpInstance.AsQuestionAndMatchesConfirmation(request);
            }
            else
            {
                _dialogLifetimeController.DlpInstance.AsQuestionAndAnswerConfirmation(request);
            }

            // Always true, whichever layout was chosen.
            return Task.FromResult(true);
        }
    }
}
