/*
 * Static helpers used across the Outlook add-in. They look up the versions of Outlook, the add-in,
 * the WebView2 runtime and Windows, format byte counts for display, and create and delete
 * temporary folders. They also build text for showing users and addresses and for quoted reply
 * bodies in HTML and plain text. Both reply builders rely on ParseMimeAddress to list recipients.
 * The two registry lookups catch every exception and return an empty result instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Mail;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class Utilities
    {
        /// <summary>
        /// Return the Outlook version
        /// </summary>
        public static Version GetOutlookVersion()
        {
            // The version string of the running Outlook is read through the add-in's Application
            // object, and the Version constructor throws if that string isn't in major.minor form.
            var dd = (Microsoft.Office.Interop.Outlook._Application)Globals.SwitchAddin.Application;
            return new Version(dd.Version);
        }

        public static Version GetAddinVersion()
        {
            // This is the version of the assembly holding this code, as recorded in its assembly
            // name.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Indexed by the whole power of 1024, so index 6 covers the largest long values.
        /// </summary>
        private static readonly string[] SizeSuffixes = { "bytes", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>A byte count for display: 1536 gives "1.5 KB".</summary>
        public static string SizeSuffix(long value)
        {
            // Negative counts recurse on their magnitude and get a minus sign, so -2048 gives
            // "-2.0 KB".
            if (value < 0)
            {
                return "-" + SizeSuffix(-value);
            }

            if (value < 1024)
            {
                return value + " bytes";
            }

            // Multiplication binds tighter than the shift, so the divisor is 1024 to the power
            // mag. For 5,242,880, the log base 1024 is about 2.23, giving mag 2; the divisor is 1L
            // << 20 = 1,048,576, and the result formats as "5.0 MB", always with a '.' because the
            // invariant culture is used.
            var mag = (int)Math.Log(value, 1024);
            return (value / (decimal)(1L << mag * 10)).ToString("N1", System.Globalization.CultureInfo.InvariantCulture) + " " + SizeSuffixes[mag];
        }

        public static string GetTemporaryFolder(Guid uuid)
        {
            // Each uuid gets its own folder, named by the uuid's 32 hex digits without hyphens,
            // under a switch folder in the temp path; CreateDirectory also makes missing parents
            // and does nothing if the folder exists.
            string dest = Path.Combine(Path.GetTempPath(), "switch\\eswo-" + uuid.ToString("N"));
            Directory.CreateDirectory(dest);
            return dest;
        }

        public static string GetAssemblyLocation()
        {
            // CodeBase is a file URI, so it is parsed and LocalPath turns it back into a
            // file-system path before the containing folder is taken.
            var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(uri.LocalPath);
        }

        public static void DeleteDirectory(string path)
        {
            try
            {
                // Deletes the folder and everything under it; any failure, such as a file still in
                // use, is traced with the path and swallowed, so the exception does not reach the
                // caller.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.FailedToDeleteTemp2, path, e.ToString());
            }
        }

        public static string ToLocalClientTimeString(DateTime? utcDate)
        {
            // Null gives an empty string; otherwise the value is converted to the machine's time
            // zone, with Kind Unspecified treated as UTC, and the month name follows the current
            // culture.
            return utcDate?.ToLocalTime().ToString("dd MMM yyyy HH:mm") ?? String.Empty;
        }

        public static string UserInfoToDisplayString(UserAccountInfo userInfo, bool addOrganization)
        {
            // Produces "DisplayName (UserPrincipalName)", with ", OrganizationName" appended when
            // addOrganization is set.
            var suffix = new StringBuilder();
            suffix.Append(userInfo.DisplayName);
            suffix.AppendFormat(" ({0})", userInfo.UserPrincipalName);
            if (addOrganization)
            {
                suffix.AppendFormat(", {0}", userInfo.OrganizationName);
            }

            return suffix.ToString();
        }

        public static string ParseMimeAddress(IReadOnlyList<MimeAddress> addresses, string currentUser = null)
        {
            var result = new StringBuilder();

            // Entries whose address equals currentUser (case-sensitive, ordinal) are left out, and
            // a null currentUser keeps every entry with an address. Entries with a display name
            // read "Name <address>", the others show the bare address, and entries are joined with
            // "; ".
            for (int i = 0; i < addresses.Count; i++)
            {
                if (currentUser != addresses[i].Address)
                {
                    string address = addresses[i].DisplayName != null ? addresses[i].DisplayName + " <" + addresses[i].Address + ">" : addresses[i].Address;

                    if (i != addresses.Count - 1) { result.Append(address + "; "); }
                    else { result.Append(address); }
                }
            }

            return result.ToString();
        }

        public static IEnumerable<RecipientInfo> ToRecipientInfo(this IEnumerable<Recipient> recipients)
        {
            // Converts eagerly into a list, so each recipient is converted once at call time
            // rather than on every enumeration.
            List<RecipientInfo> result = new List<RecipientInfo>();
            foreach (var rec in recipients)
            {
                result.Add(rec.ToRecipientInfo());
            }
            return result;
        }

        public static string HtmlReply(MimeMessage message)
        {
            string date = null;
            // With no date, the Sent line falls back to message.Date.ToString(), which for an
            // empty nullable is an empty string.
            if (message.Date != null)
            {
                date = message.Date.Value.ToString("dd MMMM yyyy hh:mm");
            }

            string subject;
            // A subject already starting with "RE:" is kept as is, so repeated replies don't stack
            // prefixes; the check is case-sensitive, so "Re:" gets another prefix.
            if (message.Subject.StartsWith("RE:"))
            {
                subject = message.Subject;
            }
            else
            {
                subject = "RE: " + message.Subject;
            }

            // The header values are HTML-encoded; the original body is already HTML and goes in
            // unchanged after the header block.
            return "<html><body style='font-size:16px'>" +
                "<br/><br/><hr>" +
                $"<strong>From:</strong> {System.Net.WebUtility.HtmlEncode(message.From.DisplayName ?? message.From.Address)}<br/>" +
                $"<strong>Sent:</strong> {System.Net.WebUtility.HtmlEncode(date ?? message.Date.ToString())}<br/>" +
                $"<strong>To:</strong> {System.Net.WebUtility.HtmlEncode(ParseMimeAddress(message.To))}<br/>" +
                $"<strong>Cc:</strong> {System.Net.WebUtility.HtmlEncode(ParseMimeAddress(message.Cc))}<br/>" +
                $"<strong>SendingFrom:</strong> {System.Net.WebUtility.HtmlEncode(subject)}" +
                "<br/><br/>" +
                $"{message.HtmlView.Content}" +
                "</body></html>";
        }

        /// <summary>
        /// Plain-text counterpart of HtmlReply, with the same date and subject rules, CRLF line
        /// breaks and no encoding.
        /// </summary>
        public static string PlainReply(MimeMessage message)
        {
            string date = null;

            if (message.Date != null)
            {
                date = message.Date.Value.ToString("dd MMMM yyyy hh:mm");
            }

            string subject;
            if (message.Subject.StartsWith("RE:"))
            {
                subject = message.Subject;
            }
            else
            {
                subject = "RE: " + message.Subject;
            }

            return "\r\n\r\n" +
                   "-----Original Message-----\r\n" +
                  $"From: {message.From.DisplayName ?? message.From.Address}\r\n" +
                  $"Sent: {date ?? message.Date.ToString()}\r\n" +
                  $"To: {ParseMimeAddress(message.To)}\r\n" +
                  $"Cc: {ParseMimeAddress(message.Cc)}\r\n" +
                  $"SendingFrom: {subject}" +
                   "\r\n\r\n" +
                  $"{message.PlainTextView.Content}";
        }

        /// <summary>
        /// Removes rather than replaces every character the platform disallows in file names, so
        /// "a/b:c" gives "abc". Null gives an empty string, as does a name made only of such
        /// characters.
        /// </summary>
        public static string SanitizeFilename(string input)
        {
            var sb = new StringBuilder();
            char[] invalid = Path.GetInvalidFileNameChars();
            string safeString = input ?? "";

            for (int i = 0; i < safeString.Length; i++)
            {
                char current = safeString[i];
                if (!invalid.Contains(current))
                {
                    sb.Append(current);
                }
            }

            return sb.ToString();
        }

        public static Maybe<Version> GetWebView2Version()
        {
            try
            {
                //https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/distribution?tabs=csharp#detect-if-a-webview2-runtime-is-installed
                var regLocationStrings = new[]
                {
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"HKEY_CURRENT_USER\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"
                };

                // Tries the four locations in order and returns the first non-empty "pv" value.
                // The empty-string default and the as-cast make a missing key, a missing value or
                // a non-string value all count as not found.
                foreach (var location in regLocationStrings)
                {
                    var version = Microsoft.Win32.Registry.GetValue(location, "pv", "") as string;
                    // just return first found non null version
                    if (!string.IsNullOrEmpty(version))
                    {
                        // A malformed version string makes the Version constructor throw, and the
                        // catch below turns that into None, just like the not-found case.
                        return new Version(version);
                    }
                }

                return Maybe<Version>.None();

            }
            catch
            {
                return Maybe<Version>.None();
            }
        }

        public static string GetWindowsBuildNumber()
        {
            try
            {
                // Builds "CurrentBuild.UBR" from the Windows version key, so CurrentBuild "100"
                // with UBR 2 gives "100.2". An empty part gives an empty string, and so does any
                // exception, including one raised by a missing UBR value.
                var keyValue = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                var ubr = keyValue?.GetValue("UBR").ToString();
                var currentBuild = keyValue?.GetValue("CurrentBuild") as string;

                if (string.IsNullOrEmpty(ubr) || string.IsNullOrEmpty(currentBuild))
                {
                    return string.Empty;
                }

                return $"{currentBuild}.{ubr}";
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
