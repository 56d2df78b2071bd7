using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    internal static class IngestionSettingsFactory
    {
        /// <summary>
        /// Every ingestion setting is read from policy once, at the time of this call. Later policy
        /// changes need a new call to take effect.
        /// </summary>
        public static IngestionSettings Create(IPolicyProvider policyProvider)
        {
            return new IngestionSettings(
                riskBasedProtectionServer: policyProvider.GetRiskBasedProtectionServer(),
                dlpLogging: policyProvider.ShouldPutDlpLog(),
                subjectLoggingEnabled: policyProvider.ShouldPutSubject(),
                hash: policyProvider.ShouldPutSubjectHash(),
                shouldIngest: policyProvider.ShouldIngest(),
                ingestOnSend: policyProvider.ShouldIngestOnSend(),
                ingestionInterval: policyProvider.IngestionInterval,
                ingestionStatus: policyProvider.GetIngestionStatus(),
                subjectNormalizationPattern: policyProvider.GetSubjectNormalizationPattern());
        }
    }
}
