/*
 * Asks the user to pick a security label by emitting the security request prompt, and returns
 * without a DEM because the choice is not made within this call.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    /// <summary>
    /// Asks the user for one of the requested security labels; the answer resumes the DLP start
    /// with that label (DialogSecurityReceiver).
    /// </summary>
    internal sealed class RequireSecurityLabelUserInteraction : RequireUserInteraction
    {
        public RequireSecurityLabelUserInteraction(
            IDialogMessageEmitter dialogMessageEmitter,
            IDataProviderMessageEmitter dataProviderMessageEmitter,
            IRequireClassificationPolicy requireClassificationPolicy)
            : base(dialogMessageEmitter, dataProviderMessageEmitter, requireClassificationPolicy)
        {
        }

        public override InteractionResult PerformInteraction(DEMSelectionParameters demSelectionParameters, ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Ignores the selection parameters: the prompt is built from the active DEM info
            // alone, tied to the send by the correlation id.
            DataProviderMessageEmitter.DlpSecurityMessageEmitter().Emit(correlationId, activeDemInfo, DialogMessageEmitter.SecurityRequestEmitter());
            return new InteractionResult(null);
        }
    }
}
