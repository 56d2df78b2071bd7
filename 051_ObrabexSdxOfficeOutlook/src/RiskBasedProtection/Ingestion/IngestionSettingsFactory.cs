/*
 * Builds a snapshot of the ingestion settings by reading each value from the policy provider once.
 */
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionSettingsFactory
    {
        public static IngestionSettings Create(IPolicyProvider policyProvider)
        {
            // The ingestion status from policy becomes the file suffix, so it picks the state and
            // history file names through IngestionFilename and IngestionHistoryFilename.
            return new IngestionSettings(
                riskBasedProtectionServer: policyProvider.GetRiskBasedProtectionServer(),
                shouldPutDlpLog: policyProvider.ShouldPutDlpLog(),
                shouldPutSubject: policyProvider.ShouldPutSubject(),
                shouldPutSubjectHash: policyProvider.ShouldPutSubjectHash(),
                shouldIngest: policyProvider.ShouldIngest(),
                shouldIngestOnSend: policyProvider.ShouldIngestOnSend(),
                ingestionInterval: policyProvider.IngestionInterval,
                ingestionFileSuffix: policyProvider.GetIngestionStatus(),
                subjectNormalizationPattern: policyProvider.GetSubjectNormalizationPattern());
        }
    }
}
