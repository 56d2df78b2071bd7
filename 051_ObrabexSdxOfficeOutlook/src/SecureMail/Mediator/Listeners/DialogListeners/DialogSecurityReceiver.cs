/*
 * Turns the user's pick in a security label drop-down into an updated DLP start message. The
 * shared base handler finds the stored DlpStartMessage by correlation id, records the response,
 * calls ProcessResult and then sends that same message through the mediator. ProcessResult writes
 * the chosen label id into the selection parameters and rebuilds the compose change message so it
 * carries the new classification and its sensitivity.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.Dialogs;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
    using Obrabex.Sdx.Office.Outlook.Send;

    using MediatR;

    /// <summary>
    /// The dialog security receiver.
    /// </summary>
    internal sealed class DialogSecurityReceiver : DlpProcessReceiver<SecurityDropDownResponse>
    {
        /// <summary>
        /// The classification resolver.
        /// </summary>
        private readonly IClassificationResolver _classificationResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogSecurityReceiver"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        /// <param name="classificationResolver">
        /// The classification resolver.
        /// </param>
        public DialogSecurityReceiver(IMediator mediator, IHandlerContainer handlerContainer, IClassificationResolver classificationResolver)
            : base(mediator, handlerContainer)
        {
            // Kept so ProcessResult can look up the sensitivity of the chosen label.
            _classificationResolver = classificationResolver;
        }

        /// <summary>
        /// Process the inbound response.
        /// </summary>
        /// <param name="dlpStartMessage">
        /// The <see cref="DlpStartMessage"/>.
        /// </param>
        public override void ProcessResult(DlpStartMessage dlpStartMessage)
        {
            // The base Handle sets Response before it calls ProcessResult, so this is the
            // drop-down response now being handled.
            var selectedClassificationId = Response.SelectedItemId;

            // Set the selected security label.
            dlpStartMessage.DemSelectionParameters.SecurityLabelId = selectedClassificationId;

            // Stays 0 when the resolver yields no label for the id; the lambda below runs only
            // when a label is found.
            int selectedSensitivity = 0;
            _classificationResolver.LabelFrom(selectedClassificationId).MatchSome(
                label =>
                {
                    selectedSensitivity = label.Sensitivity;
                });

            // Every field except the classification id and sensitivity is copied from the current
            // compose change message, so the rest of the mail data is carried over.
            var mailItemChanged = new MailItemChangeEvent
            {
                ClassificationId = selectedClassificationId,
                DefaultClassificationId = dlpStartMessage.ComposeChangeMessage.DefaultClassificationId,
                ClassificationSensitivity = selectedSensitivity,
                EmailIdentifier = dlpStartMessage.ComposeChangeMessage.EmailIdentifier,
                ConversationIndex = dlpStartMessage.ComposeChangeMessage.ConversationIndex,
                InReplyTo = dlpStartMessage.ComposeChangeMessage.InReplyTo,
                SendingFromAddress = dlpStartMessage.ComposeChangeMessage.SendingFromAddress,
                SendingSenderAddress = dlpStartMessage.ComposeChangeMessage.SendingSenderAddress,
                Subject = dlpStartMessage.ComposeChangeMessage.Subject,
                Recipients = dlpStartMessage.ComposeChangeMessage.Recipients,
                PropertyAccessor = dlpStartMessage.ComposeChangeMessage.PropertyAccessor,
                MessageClass = dlpStartMessage.ComposeChangeMessage.MessageClass,
                Body = dlpStartMessage.ComposeChangeMessage.Body
            };

            // Set on the same DlpStartMessage the base Handle sends next, so the send carries the
            // new classification.
            dlpStartMessage.ComposeChangeMessage = new ComposeChangeMessage(mailItemChanged);
        }
    }
}
