/*
 * Chooses how a DEM is picked from the active list: a single enabled DEM is used automatically;
 * otherwise, with the wizard skipped, the first enabled and selected DEM is used.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

    using System.Linq;

    internal sealed class SelectionStrategyFactory
    {
        private SelectionStrategyFactory()
        {
        }

        public static ISelectionStrategy StrategyFor(ActiveDEMInfo activeInfo)
        {
            // Example: a list with one enabled DEM gives auto selection even when SkipWizard is
            // false, while a single disabled DEM falls through to the SkipWizard check.
            if (activeInfo.Count == 1 && activeInfo[0].Enabled)
            {
                return new AutoSelectionDemInfo(activeInfo, activeInfo[0]);
            }

            if (activeInfo.SkipWizard)
            {
                return new UserSelectionDemInfo(activeInfo, activeInfo.FirstOrDefault(dem => dem.Enabled && dem.Selected));
            }

            // Null means neither rule applied, and callers have to handle it.
            return null;
        }
    }
}
