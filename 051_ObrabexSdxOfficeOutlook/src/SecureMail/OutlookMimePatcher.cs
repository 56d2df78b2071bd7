/*
 * Copies a MIME message from one stream to another, keeping only content and threading headers.
 * When asked, it also adds To and Cc headers built from Outlook recipients. The input stream is
 * rewound first, so it must be seekable.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class OutlookMimePatcher
    {
        public void Prepare(Stream inStream, Stream outStream, Recipient[] recipients, bool includeRecipients)
        {
            inStream.Seek(0, SeekOrigin.Begin);

            using (var email = new MimeMessage(inStream, true, true))
            {
                // Removing a header shifts the later ones down. Decrementing i makes the loop
                // check the same index again after each removal.
                for (int i = 0; i < email.Header.Count; i++)
                {
                    MimeHeader header = email.Header[i];
                    if (!PermitHeader(header.HeaderName))
                    {
                        email.Header.Remove(header);
                        i--;
                    }
                }

                if (includeRecipients)
                {
                    // Recipients are flattened before filtering. Only olTo and olCC recipients are
                    // written, so BCC recipients never reach the output headers.
                    IEnumerable<Recipient> flattenedList = recipients.FlattenForMime();

                    // This query is deferred, so it runs once for Any and again when the header is
                    // built.
                    IEnumerable<MimeAddress> toAddresses = (from r in flattenedList
                                                            where r.Type == Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo
                                                            select new MimeAddress(r.Smtp, r.DisplayName));

                    // An empty To or Cc list adds no header at all, rather than an empty one.
                    if (toAddresses.Any())
                    {
                        email.Header.Add(MimeHeaderFactory.CreateRecipientListHeader("To", toAddresses));
                    }

                    IEnumerable<MimeAddress> ccAddresses =  (from r in flattenedList
                                                             where r.Type == Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC
                                                             select new MimeAddress(r.Smtp, r.DisplayName));

                    if (ccAddresses.Any())
                    {
                        email.Header.Add(MimeHeaderFactory.CreateRecipientListHeader("Cc", ccAddresses));
                    }
                }

                email.Write(outStream);
            }
        }

        /// <summary>
        /// Headers are kept by case-insensitive prefix, so a name like "Content-Type-X" is also
        /// kept. Every other header is dropped, including From, Subject and the original To and Cc.
        /// </summary>
        private static bool PermitHeader(string headerName)
        {
            if (headerName.StartsWith("MIME-Version",    System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("Content-Type",   System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("Content-Transfer-Encoding", System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("Content-Language", System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("Message-ID",     System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("In-Reply-To",    System.StringComparison.OrdinalIgnoreCase) ||
                headerName.StartsWith("References",     System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }
    }
}
