using System;
using System.Collections.Generic;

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
        /// Marks the planned day of this date done, so that later plans leave it out
        /// </summary>
        void MarkCompleted(DateTime date);
    }
}
