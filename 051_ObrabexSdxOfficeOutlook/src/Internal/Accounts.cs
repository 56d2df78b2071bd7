using Microsoft.Office.Interop.Outlook;
using outlook = Microsoft.Office.Interop.Outlook;
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains Outlook Account Utility methods.
    /// </summary>
    internal static class Accounts
    {
        /// <summary>
        /// Gets the account for SMTP address.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Account.</returns>
        public static outlook.Account GetAccountForSmtpAddress(string address)
        {
            NameSpace session = Globals.SwitchAddin.Application.Session;

            // Outlook collections are 1-based, hence the loop from 1 to Count.
            for (int i = 1; i <= session.Accounts.Count; i++)
            {
                outlook.Account account = session.Accounts[i];
                // Matching ignores case. Returns null when no account has this SMTP address.
                if (account.SmtpAddress.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                {
                    return account;
                }
            }

            return null;
        }
    }
}
