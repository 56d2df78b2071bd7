using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal static class MapiUtilities
    {
        /// <summary>True when the item's folder is in the delivery store of an IMAP account of the session.</summary>
        public static bool IsImapMessage(MailItem item)
        {
            var storeId = (item.Parent as MAPIFolder)?.Store?.StoreID;
            return storeId != null && Globals.SwitchAddin.Application.Session.Accounts.Cast<Account>()
                .Any(account => account.AccountType == OlAccountType.olImap && account.DeliveryStore?.StoreID == storeId);
        }
    }
}
