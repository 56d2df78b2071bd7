namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The dialog tag request confirmation receiver.
    /// </summary>
    internal sealed class DialogTagRequestConfirmationReceiver : DlpProcessReceiver<TagRequestMatchesConfirmationResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogTagRequestConfirmationReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        public DialogTagRequestConfirmationReceiver(IMediator mediator, IHandlerContainer handlerContainer)
            : base(mediator, handlerContainer)
        {
        }

        /// <summary>
        /// Build a tag list based on the target select by the user.
        /// </summary>
        /// <param name="dlpStartMessage">
        /// The <see cref="DlpStartMessage"/>.
        /// </param>
        public override void ProcessResult(DlpStartMessage dlpStartMessage)
        {
            // Same single-option result as the prevent-failed receiver; only the response type
            // differs.
            var tagList = HandlerContainer.Container[dlpStartMessage.CorrelationId].AdditionalInformation.RequestTag;
            TagListBuilder.BuildSingleOptionResult(tagList, dlpStartMessage.DemSelectionParameters);
        }
    }
}
