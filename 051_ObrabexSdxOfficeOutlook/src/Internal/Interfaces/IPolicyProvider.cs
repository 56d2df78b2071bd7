/*
 * Exposes the policy values the plugin reads: the risk-based protection server, which message data
 * to log or ingest, ingestion timing and status, the timeout, send confirmation and body lengths.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal.Interfaces
{
    /// <summary>
    ///
    /// Provider for any policies that are used in the plugin.
    ///
    /// </summary>
    public interface IPolicyProvider
    {
        string GetRiskBasedProtectionServer();

        bool ShouldPutDlpLog();

        bool ShouldPutSubject();

        bool ShouldPutSubjectHash();

        /// <summary>
        /// Returns an int, not a bool like its neighbours.
        /// </summary>
        int ShouldIngest();

        bool ShouldIngestOnSend();

        TimeSpan IngestionInterval { get; }

        string GetIngestionStatus();

        string GetSubjectNormalizationPattern();

        TimeSpan TimeOut { get; }

        ConfirmSendPolicy GetConfirmSendPolicy();

        /// <summary>
        /// Nullable, so callers must handle a missing length.
        /// </summary>
        int? GetOpinionBodyLength();

        int? GetIngestionBodyLength();

        bool UserHasCloudUploadDem();
    }
}
