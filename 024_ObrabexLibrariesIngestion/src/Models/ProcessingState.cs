/*
 * Models the ingestion state file as two lists: planned days with their completion flags, and
 * emails identified by message id and send time.
 */
namespace Obrabex.Libraries.Ingestion.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>The ingestion state file: planned days and the emails seen.</summary>
    public sealed class ProcessingState
    {
        /// <summary>
        /// Both lists start empty, not null, so a new state can be enumerated at once. The public
        /// setters can still replace them.
        /// </summary>
        public IEnumerable<IngestionProcess> IngestionProcesses { get; set; } = new List<IngestionProcess>();

        public IEnumerable<IngestedEmail> Emails { get; set; } = new List<IngestedEmail>();
    }

    public sealed class IngestionProcess
    {
        public Guid Id { get; set; }

        public DateTime Date { get; set; }

        public bool Completed { get; set; }
    }

    public sealed class IngestedEmail
    {
        public string MessageId { get; set; }

        public DateTime SentUtc { get; set; }

        public bool Completed { get; set; }
    }
}
