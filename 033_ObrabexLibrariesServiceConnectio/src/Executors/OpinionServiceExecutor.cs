/*
 * Runs a get-opinion call through the opinion retry policy and maps the outcome to true or false
 * after notifying the interaction request. The factory builds that policy from only the allowable
 * exceptions and the break duration.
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
    internal class OpinionServiceExecutor : ServiceExecutor<GetOpinionRequest, GetOpinionResponse>
    {
        private readonly ITraceSource<ConnectionEventIds> _tracer;
        private readonly IAsyncPolicy _retryPolicy;
        public OpinionServiceExecutor(IPolicyFactory policyFactory, ITraceSource<ConnectionEventIds> tracer, IRequireThreatProtectionPolicy tpPolicy)
            : base(tracer, tpPolicy)
        {
            _tracer = tracer;
            _retryPolicy = policyFactory.OpinionPolicy(AllowableExceptions, TimeSpan.FromMinutes(DurationOfBreakInMinutes));
        }

        protected override async Task<bool> ExecuteContext(ExecutionContext<GetOpinionRequest, GetOpinionResponse> request, CancellationToken token)
        {
            try
            {
                // No Polly context is passed here, so the policy receives only the cancellation
                // token, and TaskToPerform is called again on every attempt.
                var response = await _retryPolicy.ExecuteAsync((ct) => request.TaskToPerform(), token);
                request.Context.OnSuccess(response);
                _tracer.Trace(ConnectionEventIds.ExecutionSuccess);
                return true;
            }
            catch (Exception ex)
            {
                // The exception object itself is passed to the trace, not only its message;
                // exceptions thrown by OnSuccess or the success trace also land in this catch.
                _tracer.Trace(ConnectionEventIds.ExecutionException, ex);
                request.Context.OnException(ex);
            }
            return false;
        }
    }
}
