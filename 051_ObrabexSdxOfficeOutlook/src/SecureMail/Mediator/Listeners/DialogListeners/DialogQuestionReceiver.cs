namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The dialog question receiver.
    /// </summary>
    internal sealed class DialogQuestionReceiver : DlpProcessReceiver<QuestionResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogQuestionReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        public DialogQuestionReceiver(IMediator mediator, IHandlerContainer handlerContainer)
            : base(mediator, handlerContainer)
        {
        }

        /// <summary>
        /// Build the DLP start message with the input tags.
        /// </summary>
        /// <param name="dlpStartMessage">
        /// The DLP start message.
        /// </param>
        public override void ProcessResult(DlpStartMessage dlpStartMessage)
        {
            // Looks up by the response's correlation id, unlike the sibling receivers that use the
            // start message's id. Both lead to the same entry when the ids match.
            var tagList = HandlerContainer.Container[Response.CorrelationId].AdditionalInformation.RequestTag;

            // Passes the question and answer text from the response so they are recorded in the
            // selection parameters before the check resumes.
            TagListBuilder.BuildQuestionAnsAnswerResult(tagList, dlpStartMessage.DemSelectionParameters, Response.Question, Response.Answer);
        }
    }
}
