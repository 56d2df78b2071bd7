/*
 * Runs a batch of searches one after another and tells registered listeners when the batch starts
 * and when it finishes. The executor's dates are reset, then searches run one at a time for as
 * long as the executor reports more remain. Each search gets the registered process-event handlers
 * and a fresh wait handle, which it must set before the loop moves on. Handlers register through
 * the two Accept methods and are included only if added before a run begins.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
    using Obrabex.Libraries.Diagnostics;
    using Obrabex.Libraries.IngestionLibrary.Contract;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.ControlLibraries.FileTransferMonitor.Annotations;

    internal sealed class IngestionProcessor : IIngestionProcessor
    {
        [NotNull]
        private readonly ISearchExecutor _executor;
        private readonly ITraceWrapper _tracer;

        [NotNull]
        [ItemNotNull]
        private readonly List<IHandleIngestionProcessEvent> _processEvents = new List<IHandleIngestionProcessEvent>();

        private readonly List<IHandleIngestionEvents> _ingestionEvents = new List<IHandleIngestionEvents>();

        internal IngestionProcessor([NotNull] ISearchExecutor executor, [NotNull]ITraceWrapper tracer)
        {
            _executor = executor;
            _tracer = tracer;
        }

        /// <summary>
        /// Runs searches until none remain, waiting for each one to signal before starting the
        /// next; the ingestion event handlers hear when the run starts and when it ended. Errors
        /// are traced and stop the loop (with no end told), and true is returned in every case.
        /// </summary>
        public bool StartIngestingFrom()
        {
            try
            {
                _tracer.Trace(AddinEventIds.IngestingProcessStart);
                // DateTime.UtcNow is read inside the lambda, so each handler can receive a
                // slightly different time.
                _ingestionEvents.ForEach(e => e.ProcessingStarted(DateTime.UtcNow));
                // Dates are reset before the loop so that each run starts from the executor's
                // initial state.
                _executor.ResetDates();

                while (_executor.SearchesExist)
                {
                    // A new event is made for each search, so a signal left over from the previous
                    // search cannot release the wait for the next one.
                    var resetEvent = new ManualResetEventSlim();
                    _executor.PerformSearch(_processEvents, resetEvent);
                    // Wait has no timeout, so the calling thread stays blocked until the executor
                    // sets this event.
                    resetEvent.Wait();
                }
                _ingestionEvents.ForEach(e => e.ProcessingCompleted(DateTime.UtcNow));
            }
            catch (Exception e)
            {
                // Only the message is traced, and any remaining searches are not run.
                _tracer.Trace(AddinEventIds.UnexpectedIngestionError, e.Message);
            }

            return true;
        }

        public void AcceptIngestionEvents(IHandleIngestionEvents ingestionEvents)
        {
            _ingestionEvents.Add(ingestionEvents);
        }

        public void AcceptIngestionProcessEvents([NotNull] IHandleIngestionProcessEvent processEvents)
        {
            _processEvents.Add(processEvents);
        }
    }
}
