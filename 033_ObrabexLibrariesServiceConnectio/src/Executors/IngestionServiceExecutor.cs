/*
 * Sends a batch of put-message records through the ingestion retry policy and routes the result to
 * the interaction request. On success the response goes to OnSuccess and its InsertedCount is
 * traced. An RbpException that survives the policy is wrapped, together with the original batch,
 * in an IngestionRequestException. Any other exception goes to OnException, and either failure
 * path returns false.
 */
using System.Collections.Generic;
using System.Threading;

using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Polly;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    internal sealed class IngestionServiceExecutor : ServiceExecutor<IEnumerable<PutMessageInformation>, PutMessageResponse>
    {
        private readonly ITraceSource<ConnectionEventIds> _tracer;
        private readonly IAsyncPolicy _retryPolicy;

        public IngestionServiceExecutor(IPolicyFactory policyFactory, ITraceSource<ConnectionEventIds> tracer, IRequireThreatProtectionPolicy tpPolicy)
            : base(tracer, tpPolicy)
        {
            _tracer = tracer;
            _retryPolicy = policyFactory.IngestionPolicy(AllowableExceptions, System.TimeSpan.FromMinutes(DurationOfBreakInMinutes), System.TimeSpan.FromMinutes(2));
        }

        protected override async Task<bool> ExecuteContext(ExecutionContext<IEnumerable<PutMessageInformation>, PutMessageResponse> request, CancellationToken token)
        {
            try
            {

                var context = new Context { { "request", request.Context } };
                // The delegate calls TaskToPerform on every attempt, so each retry creates a new
                // task, and the policy sees the request through the context built just above.
                var response = await _retryPolicy.ExecuteAsync((con, ct) => request.TaskToPerform(), context, token);
                request.Context.OnSuccess(response);
                _tracer.Trace(ConnectionEventIds.IngestionSuccess, response.InsertedCount);
                return true;
            }
            catch (RbpException ex)
            {
                // Only a context that is an RbpInteractionIngestionRequest hears about an
                // RbpException; for any other context type the null-conditional call does nothing
                // and the failure shows only in the trace.
                _tracer.Trace(ConnectionEventIds.IngestionRbpException, ex.Message);
                (request.Context as RbpInteractionIngestionRequest)?.OnRbpException(new IngestionRequestException<PutMessageInformation>(ex, request.Context.Request));
            }
            catch (System.Exception ex)
            {
                _tracer.Trace(ConnectionEventIds.IngestionException, ex.Message);
                request.Context.OnException(ex);
            }
            return false;
        }
    }

}
