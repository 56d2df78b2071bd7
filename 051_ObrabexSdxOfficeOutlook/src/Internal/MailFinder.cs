/*
 * Collects mail from an Outlook folder tree into one list owned by the caller, depth first: a
 * folder's own matching mail comes before its subfolders' mail. Each mail is read through its
 * property accessor, its draft classification property and a Redemption session for its
 * recipients, then turned into an IngestedMail. Cancellation is checked on entry to each folder
 * and before each mail, and mail already added stays in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obrabex.Common.Diagnostics;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>
    /// V2 ingestion's mail search: the folder's own mail in the window, then each subfolder; a
    /// folder that fails is traced and skipped.
    /// </summary>
    internal sealed class MailFinder : IMailFinder
    {
        private readonly IMailClassificationFactory _classificationFactory;
        private readonly ITraceSource<AddinEventIds> _trace;

        public MailFinder(IMailClassificationFactory classificationFactory, ITraceSource<AddinEventIds> trace)
        {
            _classificationFactory = classificationFactory;
            _trace = trace;
        }

        public void ProcessFolder(IRedemptionSession session, MAPIFolder root, List<IngestedMail> ingestMails, string query, DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return;

            try
            {
                // The try covers only this folder's items, so subfolders are still visited after a
                // failure here. The window is half-open: a mail received exactly at endDate is
                // left out. ToLocalTime converts Utc or Unspecified bounds from UTC and leaves
                // Local ones as they are.
                using (var items = root.Items.WithComCleanup())
                {
                    // The query is minute-precise; the window is refiltered here to the second.
                    foreach (var item in items.Resource.Restrict(query).ComLinq<MailItem>()
                                 .Where(x => x.ReceivedTime >= startDate.ToLocalTime() && x.ReceivedTime < endDate.ToLocalTime()))
                    {
                        // Returning here also skips every subfolder of this folder.
                        if (cancellationToken.IsCancellationRequested) return;
                        ingestMails.Add(ToIngestedMail(session, item));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is traced; mails added before the failure stay in the list.
                _trace.Trace(AddinEventIds.MailFinderException, ex.Message);
            }

            // Enumerating the subfolders happens outside the try, so an error here goes to the
            // caller.
            foreach (var folder in root.Folders.ComLinq<MAPIFolder>())
            {
                ProcessFolder(session, folder, ingestMails, query, startDate, endDate, cancellationToken);
            }
        }

        public IngestionMailItemProperties GetIngestionMailItemProperties(MailItem mailItem)
        {
            using (var accessor = mailItem.PropertyAccessor.WithComCleanup())
            {
                var pa = accessor.Resource;
                // OpinionContextId, when present, becomes 32 hex digits without hyphens; when
                // absent it stays null.
                return new IngestionMailItemProperties(pa.GetCapturedMatches(), pa.GetInReplyTo(), pa.GetInternetMessageId(), pa.GetInternetReferences(),
                    pa.GetKeywords(), pa.GetMailHeader(), pa.GetOpinionIds(), pa.GetOpinionContextId()?.ToString("N"), pa.GetOriginatorSimpleDisplayName(), pa.GetTags());
            }
        }

        private IngestedMail ToIngestedMail(IRedemptionSession session, MailItem item)
        {
            // The properties are read once and shared by the sender lookup, the reply flag and
            // most of the fields below.
            var properties = GetIngestionMailItemProperties(item);
            var sender = item.GetItemSender(properties);
            string labelId;
            using (var itemProperties = item.ItemProperties.WithComCleanup())
            {
                // Null when the item has no draft property, which gives the classification factory
                // a null label.
                labelId = itemProperties.Resource.GetSwitchDraft()?.LabelId;
            }

            // The same sender fills both From and Sender, and SentOn is converted from local time
            // to UTC. The list fields are copies and stay null when a property was absent.
            // Recipients are read again through the session by entry id. The classification is
            // told the mail is a reply when InReplyTo is non-empty.
            return new IngestedMail
            {
                ConversationIndex = item.ConversationIndex,
                MessageId = properties.InternetMessageId,
                SentUtc = item.SentOn.ToUniversalTime(),
                From = sender,
                FromDisplayName = sender.Name,
                Sender = sender,
                SenderDisplayName = sender.Name,
                Recipients = IngestionUtilities.MailToRecipients(session, item.EntryID),
                Subject = item.Subject,
                Classification = _classificationFactory.Create(labelId, !string.IsNullOrEmpty(properties.InReplyToId)),
                Tags = properties.Tags,
                OpinionIds = properties.OpinionIds?.ToList(),
                OpinionContextId = properties.OpinionContextId,
                SerializedMatches = properties.CapturedMatches,
                InReplyTo = properties.InReplyToId,
                References = properties.InternetReferences?.ToList(),
                Keywords = properties.Keywords?.ToList(),
                IsEncrypted = item.IsSwitch(),
                IsSent = item.Sent,
                MessageClass = item.MessageClass
            };
        }
    }
}
