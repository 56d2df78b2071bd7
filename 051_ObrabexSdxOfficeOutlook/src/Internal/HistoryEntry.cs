/*
 * Pairs the recipients added and removed in one change. Both sequences are stored as passed and
 * are not enumerated here.
 */
using System.Collections.Generic;
using Obrabex.Sdx.Office.Outlook.DataContracts;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal class HistoryEntry
    {
        public IEnumerable<Recipient> Added { get; }
        public IEnumerable<Recipient> Removed { get; }

        public HistoryEntry(IEnumerable<Recipient> added, IEnumerable<Recipient> removed)
        {
            Added = added;
            Removed = removed;
        }
    }
}
