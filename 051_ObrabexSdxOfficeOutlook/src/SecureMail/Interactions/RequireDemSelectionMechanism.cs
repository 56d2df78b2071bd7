/*
 * Decides the delivery mechanism for a send. When the active DEM list settles it, the choice is
 * reported as complete and returned; otherwise a mechanism prompt is emitted and no DEM is
 * returned.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using System;
using System.Linq;
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    /// <summary>
    /// Picks the mechanism: a single enabled one, or with SkipWizard the enabled selected one, is
    /// taken without a prompt (as SelectionStrategyFactory); otherwise the user chooses.
    /// </summary>
    internal sealed class RequireDemSelectionMechanism : RequireUserInteraction
    {
        public RequireDemSelectionMechanism(
            IDialogMessageEmitter dialogMessageEmitter,
            IDataProviderMessageEmitter dataProviderMessageEmitter,
            IRequireClassificationPolicy requireClassificationPolicy)
            : base(dialogMessageEmitter, dataProviderMessageEmitter, requireClassificationPolicy)
        {
        }

        public override InteractionResult PerformInteraction(DEMSelectionParameters demSelectionParameters, ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // A list with one entry that is enabled takes that entry; otherwise, with SkipWizard,
            // the first enabled and selected entry; otherwise null. An empty list or a lone
            // disabled entry gives null either way.
            var element = activeDemInfo.Count == 1 && activeDemInfo[0].Enabled
                ? activeDemInfo[0]
                : activeDemInfo.SkipWizard ? activeDemInfo.FirstOrDefault(dem => dem.Enabled && dem.Selected) : null;

            if (element != null)
            {
                var demInfo = new DemInfo(activeDemInfo, element.Mechanism);
                // The completion is emitted before returning, with the same DemInfo the caller
                // receives.
                DataProviderMessageEmitter.DlpCompletionEmitter().Emit(correlationId, demInfo);
                return new InteractionResult(demInfo);
            }

            // The prompt gets the dialog side's mechanism emitter; the choice is not made within
            // this call, so the result carries no DEM.
            DataProviderMessageEmitter.DlpMechanismEmitter().Emit(correlationId, activeDemInfo, DialogMessageEmitter.MechanismMessageEmitter());
            return new InteractionResult(null);
        }
    }
}
