/*
 * An immutable bundle of the five inputs that both DLP coordinators pass to the DlpStartMessage
 * factories. The constructor rejects a null for every argument with ArgumentNullException, so
 * readers can use any property without checking for null.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners
{
    internal sealed class DlpProcessingParameters
    {
        internal DlpProcessingParameters(
            IMailItemChange composeChangeMessage,
            DEMSelectionParameters demSelectionParameters,
            IEmailJourney emailJourney,
            EmailRbpContextBuilder.EmailRbpContext emailRbpContext,
            IExpansionContextWrapper expansionContext)
        {
            // The checks run in the order written. If several arguments are null, the exception
            // names composeChangeMessage first, then demSelectionParameters, and so on.
            ComposeChangeMessage = composeChangeMessage ?? throw new ArgumentNullException(nameof(composeChangeMessage));
            DemSelectionParameters = demSelectionParameters ?? throw new ArgumentNullException(nameof(demSelectionParameters));
            EmailJourney = emailJourney ?? throw new ArgumentNullException(nameof(emailJourney));
            EmailRbpContext = emailRbpContext ?? throw new ArgumentNullException(nameof(emailRbpContext));
            ExpansionContext = expansionContext ?? throw new ArgumentNullException(nameof(expansionContext));
        }

        /// <summary>
        /// Get-only properties are set once in the constructor, so an instance cannot change after
        /// creation.
        /// </summary>
        internal IMailItemChange ComposeChangeMessage { get; }

        internal DEMSelectionParameters DemSelectionParameters { get; }

        internal IEmailJourney EmailJourney { get; }

        internal EmailRbpContextBuilder.EmailRbpContext EmailRbpContext { get; }

        internal IExpansionContextWrapper ExpansionContext { get; }
    }
}
