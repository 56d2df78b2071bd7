/*
 * Extension helpers over an Outlook MailItem used by risk-based protection. GetInternetMessageId
 * tries up to four sources in turn: the parsed mail properties, the Outlook PropertyAccessor, and
 * then two Redemption lookups by EntryID. A later source is consulted only while the value is
 * still null or empty, and Redemption failures go through Log. The other helpers read the sender,
 * test for embedded .switch attachments, and change the recipient list in place on the live item.
 */
using System;
using System.Linq;
using AddinExpress.MSO;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.libraries.OutlookDeveloperFramework.Extensions;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System.Runtime.InteropServices;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.libraries.OutlookDeveloperFramework.Wrappers;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection
{
    internal static class RbpMailItemExtensions
    {
        /// <summary>
        /// Combined with MAPI_BEST_ACCESS by bitwise OR into 0x210, and used only in the last
        /// Redemption lookup.
        /// </summary>
        private const int MAPI_NO_CACHE = 0x200;
        private const int MAPI_BEST_ACCESS = 0x10;

        public static string GetInternetMessageId(this MailItem mailItem, IMailProperties mailProperties)
        {
            // First source. A null or empty MessageId here lets the fallbacks below run.
            var messageId = mailProperties.FromOutlook(new MailWrapper(mailItem)).MessageId;

            if (string.IsNullOrEmpty(messageId))
            {
                // WithComCleanup releases the PropertyAccessor when the using block ends. This
                // read sits outside the try, so its exceptions reach the caller.
                using (var propertyAccessors = mailItem.PropertyAccessor.WithComCleanup())
                {
                    messageId = propertyAccessors.Resource.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001E") as string;
                }
            }

            // Only the Redemption attempts are guarded. If either throws, the failure is logged
            // and whatever messageId holds at that point, possibly null or empty, is returned.
            try
            {
                if (string.IsNullOrEmpty(messageId))
                {
                    // Opens a new Redemption session and reads a proptag that differs from the
                    // PropertyAccessor one only in its last character.
                    messageId = RedemptionSession.CreateSession().GetMessageFromDefaultStoreById(mailItem.EntryID).Fields["http://schemas.microsoft.com/mapi/proptag/0x1035001F"] as string;
                }

                if (string.IsNullOrEmpty(messageId))
                {
                    // Last attempt: the same lookup, opened with the flags 0x210.
                    messageId = RedemptionSession.CreateSession().GetMessageFromDefaultStoreById(mailItem.EntryID, MAPI_BEST_ACCESS | MAPI_NO_CACHE).Fields["http://schemas.microsoft.com/mapi/proptag/0x1035001F"] as string;
                }
            }
            catch (Exception ex)
            {
                ex.Log("Failed to get the Internet Message ID from Redemption.");
            }

            return messageId;
        }

        public static bool IsSwitch(this MailItem mailItem)
        {
            // True only when an attachment of embedded-item type has a FileName ending in .switch,
            // compared ignoring case. For example, an embedded item named Note.SWITCH counts, but
            // a by-value file named note.switch does not.
            return mailItem.Attachments.ComLinq<Microsoft.Office.Interop.Outlook.Attachment>().Where(x => x.Type == OlAttachmentType.olEmbeddeditem).Any(x => x.FileName.EndsWith(".switch", StringComparison.OrdinalIgnoreCase));
        }

        public static IngestedRecipient GetItemSender(this MailItem item, IngestionMailItemProperties ingestionMailItemProperties)
        {
            try
            {
                // A COMException raised anywhere in this branch is swallowed, and the fallback
                // below is used instead.
                if (!string.IsNullOrEmpty(ingestionMailItemProperties.OriginatorSimpleDisplayName))
                {
                    return new IngestedRecipient(ingestionMailItemProperties.OriginatorSimpleDisplayName, item.SenderEmailAddress.GetSmtpAddress());
                }
            }
            catch (COMException)
            {
                // Undefined error for different OSs.
            }

            // Fallback that uses SenderName and Sender.Address. Exceptions thrown here are not
            // caught.
            return new IngestedRecipient(item.SenderName, item.Sender.Address.GetSmtpAddress());
        }

        /// <summary>Takes off every recipient whose address is one of the given recipients' addresses.</summary>
        public static void RemoveAllRecipients(this MailItem mailItem, System.Collections.Generic.IEnumerable<DataContracts.Recipient> recipients)
        {
            // List.Contains compares with ordinal, case-sensitive equality, so an address that
            // differs only in letter case is not removed.
            var addresses = recipients.Select(r => r.Address).ToList();
            var outlookRecipients = mailItem.Recipients;
            // Runs backwards because removal shifts the later recipients down.
            for (var i = outlookRecipients.Count; i > 0; i--)
            {
                // Recipients is one-based, so the loop visits Count down to 1. With three
                // recipients where the 2nd and 3rd match, index 3 is removed first and then index
                // 2, which leaves the first recipient.
                if (addresses.Contains(outlookRecipients[i].Address))
                {
                    outlookRecipients.Remove(i);
                }
            }
        }

        public static void MoveAllRecipientsToBcc(this MailItem mailItem)
        {
            foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in mailItem.Recipients)
            {
                // Changes only each recipient's type. No recipient is added or removed, so every
                // To and CC entry becomes BCC.
                recipient.Type = (int)OlMailRecipientType.olBCC;
            }
        }

        /// <summary>Traces a swallowed exception with the given message.</summary>
        internal static void Log(this Exception exception, string message)
        {
            // Traces under GenericWarning2 with the given message and the exception's full
            // ToString text.
            Globals.SwitchAddin.Trace(Diagnostics.AddinEventIds.GenericWarning2, message, exception.ToString());
        }
    }
}
