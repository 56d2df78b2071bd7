using Obrabex.Libraries.IngestionLibrary.Contract;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// Runs ingestion searches and tracks their completion.
    /// </summary>
    internal interface ISearchExecutor
    {
        /// <summary>
        /// Processes a collection of searches where the last processed date has not yet been set.
        /// </summary>
        void PerformSearch(IEnumerable<IHandleIngestionProcessEvent> processor, ManualResetEventSlim completion);

        /// <summary>
        /// Resets the last completed date for all searches. (Clearing the current state)
        /// </summary>
        void ResetDates();

        /// <summary>
        /// Indiciates that the searches exist.
        /// </summary>
        bool SearchesExist { get; }
    }
}
