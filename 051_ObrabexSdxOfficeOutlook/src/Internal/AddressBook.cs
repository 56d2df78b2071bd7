using System;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// SMTP addresses from the Outlook session: Exchange ("EX") entries give their primary SMTP
    /// address, other entries their own address.
    /// </summary>
    internal static class AddressBook
    {
        private static NameSpace Session => Globals.SwitchAddin.Application.Session;

        /// <summary>The first account with an SMTP address, else the session user's address.</summary>
        public static Maybe<string> GetPrimaryMailboxSmtp()
        {
            try
            {
                foreach (Account account in Session.Accounts)
                {
                    if (!string.IsNullOrEmpty(account.SmtpAddress))
                    {
                        return Maybe<string>.Some(account.SmtpAddress);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            var address = GetSessionUserAddress();
            return string.IsNullOrEmpty(address) ? Maybe<string>.None() : Maybe<string>.Some(address);
        }

        public static string GetSessionUserAddress()
        {
            try
            {
                return GetSmtpAddress(Session.CurrentUser?.AddressEntry);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>An SMTP address as is; an Exchange address resolved through the session.</summary>
        public static string GetSmtpAddress(this string address)
        {
            if (string.IsNullOrEmpty(address) || address.IndexOf('@') > 0 && !address.StartsWith("/", StringComparison.Ordinal))
            {
                return address;
            }

            try
            {
                var recipient = Session.CreateRecipient(address);
                recipient.Resolve();
                return GetSmtpAddress(recipient.AddressEntry) ?? address;
            }
            catch (System.Exception)
            {
                return address;
            }
        }

        public static string GetSmtpAddress(AddressEntry addressEntry)
        {
            if (addressEntry == null)
            {
                return null;
            }

            return string.Equals(addressEntry.Type, "EX", StringComparison.OrdinalIgnoreCase)
                ? addressEntry.GetExchangeUser()?.PrimarySmtpAddress
                : addressEntry.Address;
        }
    }
}
