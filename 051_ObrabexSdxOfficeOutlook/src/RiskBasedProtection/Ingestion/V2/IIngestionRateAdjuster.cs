/*
 * Replaces the current ingestion rate with a new one.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal interface IIngestionRateAdjuster
    {
        void SetIngestionRate(IIngestionRate newIngestionRate);
    }
}
