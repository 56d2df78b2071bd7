namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Linq;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The dialog tag request receiver.
    /// </summary>
    internal sealed class DialogTagRequestReceiver : DlpProcessReceiver<TagRequestDropDownResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogTagRequestReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        public DialogTagRequestReceiver(IMediator mediator, IHandlerContainer handlerContainer)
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
            var dlpInfo = HandlerContainer.Container[dlpStartMessage.CorrelationId].AdditionalInformation;
            // Matches the selected id against the offered options. FirstOrDefault returns null
            // when there is no match.
            var choice = dlpInfo.RequestTag.Options.ToClassifications().FirstOrDefault(e => e.Id == Response.SelectedItemId);

            // An unmatched selection leaves the parameters unchanged, but the base handler still
            // resends the start message.
            if (choice is not null)
            {
                TagListBuilder.BuildMultipleOptionResult(dlpInfo.RequestTag, dlpStartMessage.DemSelectionParameters, choice);
            }
        }
    }
}
