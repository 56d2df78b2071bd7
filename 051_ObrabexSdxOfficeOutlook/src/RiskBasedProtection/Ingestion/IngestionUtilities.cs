/*
 * Reads a mail item's recipients through a Redemption session and sorts them into To, Cc and Bcc
 * lists of display name and SMTP address. The first overload works on a session that is already
 * open and an entry id in the default store. The second overload opens and disposes its own
 * session, then copies the result into the IngestionLibrary model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.FileTransferMonitor.Annotations;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Internal;
using Library = Obrabex.Libraries.IngestionLibrary.Models;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionUtilities
    {
        [NotNull]
        public static RecipientTo MailToRecipients(IRedemptionSession session, string entryId)
        {
            List<IngestedRecipient> to = new List<IngestedRecipient>();
            List<IngestedRecipient> cc = new List<IngestedRecipient>();
            List<IngestedRecipient> bcc = new List<IngestedRecipient>();
            Redemption.RDOMail mailItem = session.GetMessageFromDefaultStoreById(entryId);

            // Each recipient goes into at most one list, matched on its numeric type. Recipients
            // of any other type are left out, and a mail with no recipients gives three empty
            // lists.
            foreach (Redemption.RDORecipient rdoRecipient in mailItem.Recipients)
            {
                if (rdoRecipient.Type == Convert.ToInt32(RecipientType.To))
                {
                    to.Add(new IngestedRecipient(rdoRecipient.Name, rdoRecipient.SMTPAddress));
                }
                if (rdoRecipient.Type == Convert.ToInt32(RecipientType.Cc))
                {
                    cc.Add(new IngestedRecipient(rdoRecipient.Name, rdoRecipient.SMTPAddress));
                }
                if (rdoRecipient.Type == Convert.ToInt32(RecipientType.Bcc))
                {
                    bcc.Add(new IngestedRecipient(rdoRecipient.Name, rdoRecipient.SMTPAddress));
                }
            }
            return new RecipientTo(to, cc, bcc);
        }

        /// <summary>The same lists in the IngestionLibrary model, read through a session of their own.</summary>
        [NotNull]
        public static Library.RecipientTo MailToRecipients(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            // The conversion runs inside the using block and ToList forces it, so every list is
            // built before the session is disposed.
            using (IRedemptionSession session = RedemptionSession.CreateSession())
            {
                RecipientTo recipients = MailToRecipients(session, mailItem.EntryID);
                Func<IngestedRecipient, Library.IngestedRecipient> convert = r => new Library.IngestedRecipient(r.Name, r.Address);
                return new Library.RecipientTo(recipients.To.Select(convert).ToList(), recipients.Cc.Select(convert).ToList(), recipients.Bcc.Select(convert).ToList());
            }
        }
    }
}
