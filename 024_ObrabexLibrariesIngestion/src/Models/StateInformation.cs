/*
 * Models the V2 server-side state in two parts: the configured date ranges, and the cursors that
 * show how far ingestion has reached.
 */
namespace Obrabex.Libraries.Ingestion.Models
{
    using System;

    /// <summary>The V2 server-side ingestion state: the configured ranges and the cursors reached.</summary>
    public sealed class StateInformation
    {
        /// <summary>
        /// Both parts start as fresh objects holding default dates, so reading them on a new
        /// instance does not hit null.
        /// </summary>
        public IngestionConfiguration Configuration { get; set; } = new IngestionConfiguration();

        public IngestionCursors State { get; set; } = new IngestionCursors();
    }

    public sealed class IngestionConfiguration
    {
        public DateTime HistoricalStart { get; set; }

        public DateTime HistoricalEnd { get; set; }

        public DateTime CurrentStart { get; set; }
    }

    public sealed class IngestionCursors
    {
        public DateTime HistoricalCursor { get; set; }

        public DateTime CurrentCursor { get; set; }
    }
}
