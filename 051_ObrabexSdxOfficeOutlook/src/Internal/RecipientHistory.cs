/*
 * Tracks how the recipients of one mail item change by keeping snapshots of the item's Recipient
 * objects and diffing them by address. RecipientsChanged splits the current recipients into To, Cc
 * and Bcc, diffs each list against its previous snapshot, appends one combined entry to History
 * and sets RecipientsChangedSinceLastGet when anything changed; CurrentRecipients clears that
 * flag. ChangeSinceLastScan keeps its own snapshot of all recipients regardless of type and
 * returns its diff without touching History or the flag. The first call of either method compares
 * against an empty list, so every current recipient counts as added.
 */
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Server.Utilities;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using Recipient = Microsoft.Office.Interop.Outlook.Recipient;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal class RecipientHistory
    {
        /// <summary>
        /// Set only by RecipientsChanged and cleared only by CurrentRecipients, so it tells whether
        /// changes arrived since the caller last fetched the recipients.
        /// </summary>
        public bool RecipientsChangedSinceLastGet { get; private set; }
        /// <summary>
        /// Receives one entry per RecipientsChanged call, including calls where nothing changed.
        /// </summary>
        public ICollection<HistoryEntry> History { get; private set; } = new List<HistoryEntry>();

        private readonly MailItem _item;

        private List<Recipient> To = new List<Recipient>();
        private List<Recipient> Cc = new List<Recipient>();
        private List<Recipient> Bcc = new List<Recipient>();
        /// <summary>
        /// Baseline for ChangeSinceLastScan only; To, Cc and Bcc are the baselines for
        /// RecipientsChanged.
        /// </summary>
        private List<Recipient> LastScan = new List<Recipient>();

        public RecipientHistory(MailItem item)
        {
            _item = item;
        }

        public Recipients CurrentRecipients()
        {
            RecipientsChangedSinceLastGet = false;
            return _item.Recipients;
        }

        public HistoryEntry ChangeSinceLastScan()
        {
            List<Recipient> newRecipients = new List<Recipient>();
            foreach (Recipient recipient in _item.Recipients)
            {
                newRecipients.Add(recipient);
            }

            // This diff spans all recipient types, so moving a recipient between To and Cc shows
            // no change here.
            HistoryEntry entry = CompareRecipients(LastScan, newRecipients, RecipientType.Unknown);

            LastScan = newRecipients;

            return entry;
        }

        public void RecipientsChanged()
        {
            List<Recipient> newToRecipients = new List<Recipient>();
            List<Recipient> newCcRecipients = new List<Recipient>();
            List<Recipient> newBccRecipients = new List<Recipient>();

            AddRecipients(newToRecipients, newCcRecipients, newBccRecipients);

            HistoryEntry toHistory = CompareRecipients(To, newToRecipients, RecipientType.To);
            HistoryEntry ccHistory = CompareRecipients(Cc, newCcRecipients, RecipientType.Cc);
            HistoryEntry bccHistory = CompareRecipients(Bcc, newBccRecipients, RecipientType.Bcc);

            AddEntry(toHistory, ccHistory, bccHistory);

            // Snapshots are replaced only after all three diffs are taken, so each diff compares
            // against the state left by the previous call.
            To = newToRecipients;
            Cc = newCcRecipients;
            Bcc = newBccRecipients;
        }

        private void AddRecipients(ICollection<Recipient> toRecipients, ICollection<Recipient> ccRecipients, ICollection<Recipient> bccRecipients)
        {
            foreach (Recipient outlookRecipient in _item.Recipients)
            {
                // Recipients of any other type go into no list and so never appear in the history.
                if (outlookRecipient.Type == (int)OlMailRecipientType.olTo)
                {
                    toRecipients.Add(outlookRecipient);
                }
                else if (outlookRecipient.Type == (int)OlMailRecipientType.olCC)
                {
                    ccRecipients.Add(outlookRecipient);
                }
                else if (outlookRecipient.Type == (int)OlMailRecipientType.olBCC)
                {
                    bccRecipients.Add(outlookRecipient);
                }
            }
        }

        private void AddEntry(HistoryEntry toHistory, HistoryEntry ccHistory, HistoryEntry bccHistory)
        {
            List<DataContracts.Recipient> added = new List<DataContracts.Recipient>();
            added.AddRange(toHistory.Added);
            added.AddRange(ccHistory.Added);
            added.AddRange(bccHistory.Added);

            List<DataContracts.Recipient> removed = new List<DataContracts.Recipient>();
            removed.AddRange(toHistory.Removed);
            removed.AddRange(ccHistory.Removed);
            removed.AddRange(bccHistory.Removed);

            if (added.Any() || removed.Any())
            {
                RecipientsChangedSinceLastGet = true;
            }

            History.Add(new HistoryEntry(added, removed));
        }

        /// <summary>
        /// Returns set differences by address: for old {a, b} and new {b, c}, the entry has c added
        /// and a removed. Except also drops repeated addresses, so a duplicate appears once, and
        /// recipients with null addresses count as equal to each other. In RecipientsChanged, a
        /// recipient moved from To to Cc appears as removed with type To and added with type Cc.
        /// </summary>
        private HistoryEntry CompareRecipients(ICollection<Recipient> oldRecipients,
        ICollection<Recipient> newRecipients, RecipientType type)
        {
            // The equality comparer matches by Address and the hash also comes from Address, so
            // two wrappers for the same address are treated as equal.
            IEnumerable<DataContracts.Recipient> removed =
                oldRecipients.Except(
                    newRecipients,
                    new LambdaEqualityComparer<Recipient>(
                        (x, y) => x.Address == y.Address, recipient => recipient.Address?.GetHashCode() ?? 0))
                    .Select(x => new DataContracts.Recipient { Address = x.Address, RecipientType = type });

            return new HistoryEntry(
                newRecipients.Except(
                oldRecipients,
                new LambdaEqualityComparer<Recipient>(
                    (x, y) => x.Address == y.Address, recipient => recipient.Address?.GetHashCode() ?? 0))
                .Select(x => new DataContracts.Recipient { Address = x.Address, RecipientType = type }),
                removed);
        }
    }
}
