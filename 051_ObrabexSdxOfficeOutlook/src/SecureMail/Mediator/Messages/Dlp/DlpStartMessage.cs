using System;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using EmailRbpContext = Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders.EmailRbpContextBuilder.EmailRbpContext;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp
{
    /// <summary>
    /// Corresponds to interactive or non-interactive mode of the DLP message and can
    /// be considered as prospective/possible request.
    /// </summary>
    /// <seealso cref="DlpMessage" />
    internal sealed class DlpStartMessage : DlpMessage, MediatR.IRequest<bool>
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpStartMessage"/> class.
        /// </summary>
        /// <param name="demSelectionParameters">The dem selection parameters.</param>
        /// <param name="emailJourney">The email journey.</param>
        /// <param name="composeChangeMessage">The compose change message.</param>
        /// <param name="emailRbpContext">The email RBP context.</param>
        /// <param name="expansionContext">The expansion context.</param>
        /// <param name="interactive">if set to <c>true</c> corresponds to interactive mode.</param>
        private DlpStartMessage(
            DEMSelectionParameters demSelectionParameters,
            IEmailJourney emailJourney,
            IMailItemChange composeChangeMessage,
            EmailRbpContext emailRbpContext,
            IExpansionContextWrapper expansionContext,
            bool interactive)
        {
            // The selection parameters, journey, RBP context and expansion context are fixed for
            // the life of the message. ComposeChangeMessage has a setter and can be replaced
            // later.
            DemSelectionParameters = demSelectionParameters;
            EmailJourney = emailJourney;
            ComposeChangeMessage = composeChangeMessage;
            EmailRbpContext = emailRbpContext;
            ExpansionContext = expansionContext;
            
            // for better traceability, use the same identifier for each message, in other words, 
            // each message that is passed needs to have the Correlation Id.
            ExpansionResults = Maybe<ExpansionResults>.None();
            // Expansion results start as None and are filled in later through the setter.
            Interactive = interactive;
            // The correlation id comes from the email identifier, so every message for one email
            // shares it. The identifier must be a valid GUID string, or the Guid constructor
            // throws, and a null ComposeChangeMessage throws here.
            CorrelationId = new Guid(composeChangeMessage.EmailIdentifier);
        }

        /// <summary>
        /// Creates an instance with the parameter <see cref="Interactive"/> set to true.
        /// </summary>
        /// <param name="demSelectionParameters">The dem selection parameters.</param>
        /// <param name="emailJourney">The email journey.</param>
        /// <param name="composeChangeMessage">The compose change message.</param>
        /// <param name="emailRbpContext">The email RBP context.</param>
        /// <param name="expansionContext">The expansion context.</param>
        /// <returns>
        /// An instance of <see cref="DlpStartMessage" />.
        /// </returns>
        public static DlpStartMessage CreateInteractive(
            DEMSelectionParameters demSelectionParameters,
            IEmailJourney emailJourney,
            IMailItemChange composeChangeMessage,
            EmailRbpContext emailRbpContext,
            IExpansionContextWrapper expansionContext) => new DlpStartMessage(
                demSelectionParameters, emailJourney, composeChangeMessage, emailRbpContext, expansionContext, true);

        /// <summary>
        /// Creates an instance with the parameter <see cref="Interactive" /> set to false.
        /// </summary>
        /// <param name="demSelectionParameters">The dem selection parameters.</param>
        /// <param name="emailJourney">The email journey.</param>
        /// <param name="composeChangeMessage">The compose change message.</param>
        /// <param name="emailRbpContext">The email RBP context.</param>
        /// <param name="expansionContext">The expansion context.</param>
        /// <returns>
        /// An instance of <see cref="DlpStartMessage" />.
        /// </returns>
        public static DlpStartMessage CreateNonInteractive(
            DEMSelectionParameters demSelectionParameters,
            IEmailJourney emailJourney,
            IMailItemChange composeChangeMessage,
            EmailRbpContext emailRbpContext,
            IExpansionContextWrapper expansionContext) => new DlpStartMessage(
                demSelectionParameters, emailJourney, composeChangeMessage, emailRbpContext, expansionContext, false);

        /// <summary>
        /// Gets the default selection parameters required to do the initial selection.
        /// </summary>
        public DEMSelectionParameters DemSelectionParameters { get; }

        /// <summary>
        /// Gets or sets the current exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets the email journey.
        /// </summary>
        /// <value>
        /// The email journey.
        /// </value>
        public IEmailJourney EmailJourney { get; }

        /// <summary>
        /// Gets or sets the compose change message.
        /// </summary>
        /// <value>
        /// The compose change message.
        /// </value>
        public IMailItemChange ComposeChangeMessage { get; set; }

        /// <summary>
        /// Gets the email RBP context.
        /// </summary>
        /// <value>
        /// The email RBP context.
        /// </value>
        public EmailRbpContext EmailRbpContext { get; }

        /// <summary>
        /// Gets the expansion context.
        /// </summary>
        /// <value>
        /// The expansion context.
        /// </value>
        public IExpansionContextWrapper ExpansionContext { get; }

        /// <summary>
        /// Gets or sets the expansion results.
        /// </summary>
        /// <value>
        /// The expansion results.
        /// </value>
        public Maybe<ExpansionResults> ExpansionResults { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="DlpStartMessage" /> corresponds to interactive or non-interactive mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if interactive, otherwise <c>false</c>.
        /// </value>
        public bool Interactive { get; }

        /// <inheritdoc/>
        public override Guid CorrelationId { get; }
    }
}
