using Obrabex.Libraries.Core.Functional;
using OutlookAccount = Microsoft.Office.Interop.Outlook.Account;

namespace Obrabex.Sdx.Office.Outlook.Extensions.Outlook
{
    internal static class AccountExtensions
    {
        /// <summary>
        /// Gets the SmtpAddress of the account, or none when the account has no SmtpAddress.
        /// </summary>
        /// <param name="account">The session account</param>
        /// <returns>The clean SmtpAddress</returns>
        internal static Maybe<string> GetSmtpAddress( this OutlookAccount account )
        {
            // The non-empty branch relies on an implicit conversion from string to Maybe.
            return string.IsNullOrEmpty( account?.SmtpAddress )
                   ? Maybe<string>.None()
                   : account.SmtpAddress;
        }
    }
}
