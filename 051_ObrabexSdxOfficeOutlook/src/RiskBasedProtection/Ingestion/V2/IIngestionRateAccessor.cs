/*
 * A read-only view of whether ingestion is currently allowed.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal interface IIngestionRateAccessor
    {
        bool AllowIngest { get; }
    }
}
