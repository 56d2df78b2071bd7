/*
 * Turns the active DEM list into a DemInfo by asking the factory for a selection strategy and
 * letting that strategy build the result.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.Legacy;

    internal sealed class OutlookDem
    {
        private static DemInfo Resolve(ActiveDEMInfo activeDemInfo, ProgressDialogWrapper<ProgressForm> progress)
        {
            // StrategyFor can return null; in that case no DemInfo is produced.
            var selectionStrategy = SelectionStrategyFactory.StrategyFor(activeDemInfo);
            if (selectionStrategy == null)
            {
                return null;
            }

            // No argument is passed, so the strategy's progress parameter takes its default of
            // null.
            return selectionStrategy.GenerateDemInfo();
        }
    }
}
