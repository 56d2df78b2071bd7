using System;
using System.Diagnostics;
using System.Text;

namespace Obrabex.Sdx.Common
{
    /// <summary>Methods to help with performing mailto on a user's chosen e-mail client</summary>
    public static class MailTo
    {
        /// <summary>Open a new message in the user's default e-mail client</summary>
        /// <param name="recipients">Recipients of the message</param>
        /// <param name="subject">Subject of the message</param>
        /// <param name="message">Body of the message</param>
        public static void OpenMessage(string[] recipients, string bccRecipients, string subject,
                                       string message)
        {
            // Builds a mailto URI and hands it to the shell. Recipients are joined with ';' and
            // are not escaped.
            var sb = new StringBuilder();
            sb.Append("mailto: ");
            var first = true;
            if (recipients != null)
            {
                foreach (var s in recipients)
                {
                    if (!first)
                    {
                        sb.Append(";");
                    }
                    sb.Append(s);
                    first = false;
                }
            }
            if (!String.IsNullOrEmpty(bccRecipients))
            {
                sb.AppendFormat("?bcc={0}", bccRecipients);
            }
            // The subject starts the query string with '?' unless a bcc is present, in which case
            // it follows with '&'.
            sb.AppendFormat(String.IsNullOrEmpty(bccRecipients) ? "?subject={0}" : "&subject={0}", Uri.EscapeDataString(subject));
            // Uri.EscapeDataString throws on a null subject or message, before any attempt to
            // start a process.
            sb.AppendFormat("&body={0}", Uri.EscapeDataString(message));
            var p = new ProcessStartInfo(sb.ToString()) { ErrorDialog = true };

            // A failure to launch the mail client is swallowed, so the caller never learns the
            // message was not opened.
            try
            {
                Process.Start(p);
            }
            catch
            {
                // Fail silently
            }
        }
    }
}
