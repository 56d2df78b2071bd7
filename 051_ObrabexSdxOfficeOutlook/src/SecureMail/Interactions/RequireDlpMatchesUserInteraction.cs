/*
 * Chooses which of three DLP prompts to emit for a policy tag request and returns no DEM, since
 * the decision is left to the prompt.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    /// <summary>
    /// Puts the rules' tag request to the user: the connection warning when the RBP call failed
    /// or timed out, the options when the request has any, otherwise its question.
    /// </summary>
    internal sealed class RequireDlpMatchesUserInteraction : RequireUserInteraction
    {
        public RequireDlpMatchesUserInteraction(
            IDialogMessageEmitter dialogMessageEmitter,
            IDataProviderMessageEmitter dataProviderMessageEmitter,
            IRequireClassificationPolicy requireClassificationPolicy)
            : base(dialogMessageEmitter, dataProviderMessageEmitter, requireClassificationPolicy)
        {
        }

        public override InteractionResult PerformInteraction(DEMSelectionParameters demSelectionParameters, ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Either fault flag alone is enough, and it takes priority: a failed or timed-out call
            // shows the warning even when the request carries options.
            if ((demSelectionParameters.EnvironmentFlags & (EnvironmentFlags.DlpTimeout | EnvironmentFlags.DlpConnectionFault)) != 0)
            {
                DataProviderMessageEmitter.DlpPreventFailedMessageEmitter().Emit(correlationId, activeDemInfo, DialogMessageEmitter.PreventFailedEmitter());
            }
            else if (activeDemInfo.RequestTag.Options?.Length > 0)
            {
                // Options?.Length > 0 is false when Options is null, so both a missing and an
                // empty options array fall through to the plain question.
                DataProviderMessageEmitter.DlpTagRequestEmitter().Emit(correlationId, activeDemInfo, DialogMessageEmitter.TagRequestEmitter());
            }
            else
            {
                DataProviderMessageEmitter.DlpQuestionMessageEmitter().Emit(correlationId, activeDemInfo, DialogMessageEmitter.QuestionEmitter());
            }

            // Every branch ends here with a null DEM and no alternative interaction.
            return new InteractionResult(null);
        }
    }
}
