/*
 * A rate that allows ingestion, stamped with the UTC time it was created.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal sealed class FullSpeedIngestionRate : IIngestionRate
    {
        public FullSpeedIngestionRate()
        {
            // The controller compares this stamp and only accepts a rate that is newer than its
            // current one.
            CreatedTime = DateTime.UtcNow;
            AllowIngest = true;
        }

        public DateTime CreatedTime { get; }
        public bool AllowIngest { get; }
    }
}
