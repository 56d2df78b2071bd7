/*
 * Acts as an operational mode purely by delegation. New inspectors and explorers both go to the
 * Outlook manager's NewEmail, and explorer wrappers also come from the Outlook manager. Item
 * wrappers are looked up through the email store, which ReleaseAllWrappers empties.
 */
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Microsoft.Office.Interop.Outlook;
using ISdxWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxWrapper;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement
{
    internal class EmailManager : IOperationalMode
    {
        private readonly IEmailStore _emailStore;
        private readonly IOutlookManager _outlookManager;

        public EmailManager(IEmailStore emailStore, IOutlookManager outlookManager)
        {
            _emailStore = emailStore;
            _outlookManager = outlookManager;
        }

        /// <summary>
        /// Inspectors and explorers both arrive here as object, so one path serves both.
        /// </summary>
        private void NewEmail(object outlookDisplay)
        {
            _outlookManager.NewEmail(outlookDisplay);
        }

        public void OnNewInspector(object inspector)
        {
            NewEmail(inspector);
        }

        public void OnNewExplorer(Explorer explorer)
        {
            NewEmail(explorer);
        }

        public ISdxWrapper GetWrapperForItem(object item)
        {
            // Returns null when the store has no email for the item, or when that email has no
            // wrapper assigned yet.
            return _emailStore.GetEmailForItem(item)?.Wrapper;
        }

        public SdxExplorerWrapper GetWrapperForExplorer(object explorer)
        {
            return _outlookManager.GetExplorerWrapper(explorer);
        }

        public void ReleaseAllWrappers()
        {
            // Clearing the store drops every email entry at once.
            _emailStore.Clear();
        }
    }
}
