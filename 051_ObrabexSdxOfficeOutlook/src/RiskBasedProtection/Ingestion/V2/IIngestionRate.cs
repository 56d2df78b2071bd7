/*
 * Records when a rate was created and whether it allows ingestion.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    public interface IIngestionRate
    {
        DateTime CreatedTime { get; }

        bool AllowIngest { get; }
    }
}
