namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The Dialog prevent failed receiver.
    /// </summary>
    internal sealed class DialogPreventFailedReceiver : DlpProcessReceiver<RbpConnectionWarningResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogPreventFailedReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        public DialogPreventFailedReceiver(IMediator mediator, IHandlerContainer handlerContainer)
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
            // Looks up by the start message's correlation id. The base handler fetched that same
            // message by the response's id, so the two ids are expected to match.
            var tagList = HandlerContainer.Container[dlpStartMessage.CorrelationId].AdditionalInformation.RequestTag;
            // The shown code passes only the tag list and the selection parameters, so which
            // button was pressed does not reach the result here.
            TagListBuilder.BuildSingleOptionResult(tagList, dlpStartMessage.DemSelectionParameters);
        }
    }
}
