using System;
using System.Collections.Generic;
using Obrabex.Libraries.IngestionLibrary.Models;

namespace Obrabex.Libraries.Ingestion.Contract
{
    /// <summary>
    /// A day-based view of progress: which times still need sending, and which ids are already
    /// done.
    /// </summary>
    public interface IStateProcessor
    {
        /// <summary>
        /// Provides a list of processing times that are yet to ingest
        /// </summary>
        IEnumerable<DateTime> ProcessingTimes();

        /// <summary>
        /// Whether a get has been successfully ingested
        /// </summary>
        bool HasBeenIngested(string id);

        /// <summary>
        /// Marks the planned day of this date done and records the mails sent for it, so that later
        /// plans leave the day out and resume today after the last mail sent
        /// </summary>
        void MarkCompleted(DateTime date, IEnumerable<IngestableMail> sent);
    }
}
