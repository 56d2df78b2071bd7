/*
 * Base for DEM selection strategies: it holds the active DEM list and the element a subclass works
 * from, and leaves building the DemInfo to GenerateDemInfo.
 */
using DemInfo = Obrabex.Sdx.Office.Outlook.DataContracts.DemInfo;
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.Legacy;
    using Obrabex.Sdx.Office.Outlook.Properties;


    internal abstract class SelectionDemInfo : ISelectionStrategy
    {
        protected readonly ActiveDEMInfo ActiveInfo;
        /// <summary>
        /// This can be null when the factory finds no element that is both enabled and selected.
        /// </summary>
        protected readonly ActiveDEMElement ActiveDemElement;

        /// <summary>
        /// The constructor does not set this, so it stays null unless a subclass assigns it.
        /// </summary>
        protected ProgressDialogWrapper<Legacy.ProgressForm> ProgressValue;

        protected SelectionDemInfo(ActiveDEMInfo activeInfo, ActiveDEMElement activeDemElement)
        {
            ActiveInfo = activeInfo;
            ActiveDemElement = activeDemElement;
        }

        public abstract DemInfo GenerateDemInfo(ProgressDialogWrapper<Legacy.ProgressForm> progress = null);
    }
}
