/*
 * Turns the callback-based opinion and ingestion connectors into awaitable calls. Each method
 * builds an interaction whose success and failure callbacks write into locals captured by the
 * lambdas, awaits the connector, then reads those locals. An opinion failure is wrapped into the
 * returned OpinionResult, while an ingestion failure is traced and thrown. Both calls pass
 * CancellationToken.None, so callers cannot cancel them.
 */
using System.Diagnostics;
using System.Threading;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Models;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Sdx.Rbp.Client.Models;
using System.Threading.Tasks;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection
{
    /// <summary>
    ///     The Risk Based Protection client.
    /// </summary>
    internal sealed class RbpService : IRbpService
    {
        private readonly ITraceSource<AddinEventIds> _tracer;
        private readonly IOpinionServiceConnector _serviceConnector;
        private readonly IIngestionServiceConnector _ingestionConnector;

        /// <summary>
        /// Initializes a new instance of the <see cref="RbpService"/> class.
        /// </summary>
        /// <param name="tracer">A tracing source.</param>
        /// <param name="serviceConnector">An opinion service connector.</param>
        /// <param name="ingestionConnector">An ingestion service connector.</param>
        public RbpService(ITraceSource<AddinEventIds> tracer, IOpinionServiceConnector serviceConnector, IIngestionServiceConnector ingestionConnector)
        {
            _tracer = tracer;
            _serviceConnector = serviceConnector;
            _ingestionConnector = ingestionConnector;
        }

        /// <summary>
        ///     Gets a opinion from the Opinion service.
        /// </summary>
        /// <param name="request">The opinion request object.</param>
        /// <returns>The result.</returns>
        public async Task<OpinionResult> GetOpinionResponse(GetOpinionRequest request)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // Stays null if the connector finishes without invoking either callback, in which case
            // the caller receives null.
            OpinionResult result = null;

            var interaction = new RbpInteractionOpinionRequest(request)
            {
                OnSuccess = opinion =>
                {
                    // Logs risk level, tag names joined by semicolons, opinion ID and elapsed
                    // time; tags "A" and "B" are traced as "A;B".
                    _tracer.Trace(AddinEventIds.GetOpinionResponse, opinion.RiskLevel,
                        string.Join(";", opinion.Tags.Select(e => e.Name)),
                        opinion.OpinionId, stopwatch.Elapsed);

                    result = new OpinionResult(opinion, null);
                    stopwatch.Stop();
                },
                OnException = exception =>
                {
                    _tracer.Trace(AddinEventIds.RbpRequestError1, exception.Message);
                    // The exception is carried in the result rather than thrown, so callers must
                    // check the result for a failure.
                    result = new OpinionResult(null, exception);
                }
            };

            // The result is read right after this await, so the callbacks must have run by the
            // time it completes.
            await _serviceConnector.MakeRbpOpinionRequestAsync(interaction, CancellationToken.None);

            return result;
        }

        /// <summary>
        ///     Puts ingested messages to the service; a failure is traced and thrown.
        /// </summary>
        public async Task<PutMessageResponse> PutMessageResponse(PutMessageInformation[] messages)
        {
            PutMessageResponse result = null;
            // Both failure callbacks write here; for the RBP-specific one the inner RbpException
            // is kept, and a later callback overwrites an earlier one.
            System.Exception failure = null;
            var interaction = new RbpInteractionIngestionRequest(messages)
            {
                OnSuccess = response => result = response,
                OnException = exception => failure = exception,
                OnRbpException = exception => failure = exception.RbpException
            };

            await _ingestionConnector.MakeRbpIngestionRequestAsync(interaction, CancellationToken.None);
            // A recorded failure takes precedence, so any response also set by OnSuccess is
            // discarded.
            if (failure != null)
            {
                _tracer.Trace(AddinEventIds.RbpRequestError1, failure.Message);
                throw failure;
            }

            return result;
        }
    }
}
