using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>The rate while Outlook is in use: ingestion holds off until a full-speed rate arrives.</summary>
    internal sealed class ThrottledIngestionRate : IIngestionRate
    {
        public ThrottledIngestionRate()
        {
            CreatedTime = DateTime.UtcNow;
            AllowIngest = false;
        }

        public DateTime CreatedTime { get; }
        public bool AllowIngest { get; }
    }
}
