/*
 * Runs an acquire-ingest-state call through a retry policy from the policy factory and reports the
 * outcome to the interaction request's callbacks. The constructor builds the policy once from the
 * base class's AllowableExceptions and DurationOfBreakInMinutes plus a fixed two-minute span.
 * ExecuteContext then reports success or failure as true or false instead of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Rbp.Client.Models;
using Polly;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    internal sealed class AcquireIngestStateServiceExecutor : ServiceExecutor<AcquireIngestStateRequest, AcquireIngestStateResponse>
    {
        private readonly ITraceSource<ConnectionEventIds> _tracer;
        private readonly IAsyncPolicy _retryPolicy;

        public AcquireIngestStateServiceExecutor(IPolicyFactory policyFactory, ITraceSource<ConnectionEventIds> tracer, IRequireThreatProtectionPolicy tpPolicy)
            : base(tracer, tpPolicy)
        {
            _tracer = tracer;
            _retryPolicy = policyFactory.AcquireStatePolicy(AllowableExceptions, TimeSpan.FromMinutes(DurationOfBreakInMinutes), TimeSpan.FromMinutes(2));
        }

        protected override async Task<bool> ExecuteContext(ExecutionContext<AcquireIngestStateRequest, AcquireIngestStateResponse> request, CancellationToken token)
        {
            try
            {
                // The interaction request rides in the Polly context under the key "request", so
                // the policy's callbacks can reach it.
                var context = new Context { { "request", request.Context } };
                
                // TaskToPerform is invoked anew on each attempt, so a retry starts a fresh call
                // instead of re-awaiting a failed task.
                var response = await _retryPolicy.ExecuteAsync((con, ct) => request.TaskToPerform(), context, token);
                request.Context.OnSuccess(response);
                _tracer.Trace(ConnectionEventIds.IngestionAcquireStateSuccess);
                return true;
            }
            catch (Exception ex)
            {
                _tracer.Trace(ConnectionEventIds.IngestionAcquireStateException, ex.Message);
                request.Context.OnException(ex);
            }
            return false;
        }
    }

}
