/*
 * Holds the current V2 ingestion rate behind a lock. Ingestion reads from it whether it may
 * proceed, and rate changes replace the rate it holds. It starts throttled, logs that first rate,
 * and logs each later accepted change.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal sealed class IngestionRateController : IIngestionRateAccessor, IIngestionRateAdjuster
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;
        private readonly object _syncRoot = new object();
        private IIngestionRate _ingestionRate = new ThrottledIngestionRate();

        public IngestionRateController(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
            LogIngestionRate();
        }

        public bool AllowIngest
        {
            get
            {
                lock (_syncRoot)
                {
                    return _ingestionRate.AllowIngest;
                }
            }
        }

        /// <summary>
        /// An equal CreatedTime is also rejected because the check is strictly greater, and a
        /// rejected rate is dropped without being logged.
        /// </summary>
        public void SetIngestionRate(IIngestionRate newIngestionRate)
        {
            lock (_syncRoot)
            {
                // Only set the new ingestion rate if it was created after the current ingestion rate.
                if (newIngestionRate.CreatedTime > _ingestionRate.CreatedTime)
                {
                    _ingestionRate = newIngestionRate;
                    LogIngestionRate();
                }
            }
        }

        private void LogIngestionRate()
        {
            // The log shows the type name without the word IngestionRate, so
            // FullSpeedIngestionRate is logged as FullSpeed.
            _traceSource.Trace(AddinEventIds.IngestionRateChanged, _ingestionRate.GetType().Name.Replace("IngestionRate", string.Empty));
        }
    }
}
