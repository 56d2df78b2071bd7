/*
 * Maps each ingestion log event to a numeric ID, an information-level severity and a message
 * format.
 */
using Obrabex.Common.Diagnostics;
using System.Diagnostics;

namespace Obrabex.Libraries.Ingestion.Logging
{
    /// <summary>
    /// Event IDs for the Ingestion log source
    ///     60100 to 60199
    /// </summary>
    public enum IngestEventIds
    {
        /// <summary>
        /// The trailing number in each attribute matches the count of placeholders in its format,
        /// here one.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingest results sent to server [{0}] ", 1)]
        IngestSentToServer = 60100,

        [TraceEventFormat(TraceEventType.Information, "Ingest starting interval trigger, timeout: [{0}]", 1)]
        IngestStartIntervalTrigger = 60101,

        /// <summary>
        /// Gets the next implicit value, 60102; the members below keep counting up to 60109,
        /// staying inside the reserved range.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Ingest stopping interval trigger", 0)]
        IngestStopIntervalTrigger,

        [TraceEventFormat(TraceEventType.Information, "Locking ingestion state", 0)]
        IngestLockState,

        [TraceEventFormat(TraceEventType.Information, "Refreshing server state ingestion token", 0)]
        IngestRefreshingToken,

        [TraceEventFormat(TraceEventType.Information, "Update ingestion server state", 0)]
        IngestUpdatingState,

        [TraceEventFormat(TraceEventType.Information, "Reset dates", 0)]
        IngestionResetDates,

        [TraceEventFormat(TraceEventType.Information, "No Ingestion dates were found", 0)]
        NoIngestionDates,

        [TraceEventFormat(TraceEventType.Information, "{0} Ingestion dates were found", 1)]
        IngestionDatesFound,

        /// <summary>
        /// Adding members after this one continues from 60110.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "The ingestion state file has been deleted and reinitialised", 0)]
        IngestionStateFileRecreated,
    }
}
