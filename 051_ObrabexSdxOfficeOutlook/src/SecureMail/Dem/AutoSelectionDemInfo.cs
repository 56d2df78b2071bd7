/*
 * Builds the outgoing DEM info for an element whose mechanism is chosen automatically, with no
 * dialog and no use of the optional progress wrapper.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Legacy;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    /// <summary>
    /// Data for an "Auto selection" <see cref="ActiveDEMElement"/>
    /// </summary>
    internal sealed class AutoSelectionDemInfo : SelectionDemInfo
    {
        public AutoSelectionDemInfo(ActiveDEMInfo activeInfo, ActiveDEMElement activeDemElement)
            :base(activeInfo, activeDemElement)
        {
        }

        public override DemInfo GenerateDemInfo(ProgressDialogWrapper<ProgressForm> progress = null)
        {
            // Uses the element's own mechanism directly, so the result never marks the wizard as
            // shown.
            return new DemInfo(ActiveInfo, ActiveDemElement.Mechanism);
        }
    }
}
