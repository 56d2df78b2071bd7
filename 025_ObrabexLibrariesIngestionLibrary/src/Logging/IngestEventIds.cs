using Obrabex.Common.Diagnostics;
using System.Diagnostics;

namespace Obrabex.Libraries.IngestionLibrary.Logging
{
    /// <summary>
    /// Event IDs for the Ingestion log source (60100 to 60199), as in Obrabex.Libraries.Ingestion.Logging.
    /// </summary>
    public enum IngestEventIds
    {
        [TraceEventFormat(TraceEventType.Information, "Ingest results sent to server [{0}] ", 1)]
        IngestSentToServer = 60100,
    }
}
