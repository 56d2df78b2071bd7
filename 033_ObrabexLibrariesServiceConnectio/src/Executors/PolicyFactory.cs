/*
 * Builds Polly policies for calls through the RBP client. Ingestion and acquire-state calls use a
 * circuit breaker wrapped around an endless retry on chosen RbpException status codes. Opinion
 * calls use a pessimistic timeout wrapped around a breaker that counts only 503 and 521 responses.
 * Retry hooks read a "request" entry from the Polly context and call OnRetry when that entry has
 * the expected InteractionRequest type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Polly;
using Polly.CircuitBreaker;
using Polly.Retry;
using Polly.Timeout;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    internal sealed class PolicyFactory : IPolicyFactory
    {
        private readonly ITraceSource<ConnectionEventIds> _tracer;
        private readonly IRequireThreatProtectionPolicy _tpPolicy;

        public PolicyFactory(ITraceSource<ConnectionEventIds> tracer, IRequireThreatProtectionPolicy tpPolicy)
        {
            _tracer = tracer;
            _tpPolicy = tpPolicy;
        }

        public IAsyncPolicy IngestionPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak, TimeSpan retryInterval)
        {
            // The breaker is the outer policy, so it only sees what the inner retry lets through.
            // Statuses that are retried forever therefore never count toward breaking.
            IAsyncPolicy circuitBreakerPolicy = BaseCircuitBreakerPolicy(noOfAllowableExceptions, durationOfBreak);

            AsyncRetryPolicy retryPolicy = Policy
                .Handle<RbpException>(e => e.StatusCode == HttpStatusCode.NotFound ||
                                           e.StatusCode == HttpStatusCode.Forbidden ||
                                           e.StatusCode >= HttpStatusCode.InternalServerError)
                .WaitAndRetryForeverAsync(
                    (retry, context) => retryInterval,
                    (exception, i, timeSpan, context) =>
                    {
                        // The context is indexed directly, so every execution under this policy
                        // must put a "request" entry into the Polly context. OnRetry runs only for
                        // ingestion requests of this exact generic type.
                        if (context["request"] is Interactions.InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse> interactionRequest)
                        {
                            interactionRequest.OnRetry(exception);
                        }
                    });

            return circuitBreakerPolicy.WrapAsync(retryPolicy);
        }

        public IAsyncPolicy AcquireStatePolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak, TimeSpan retryInterval)
        {
            IAsyncPolicy circuitBreakerPolicy = BaseCircuitBreakerPolicy(noOfAllowableExceptions, durationOfBreak);

            AsyncRetryPolicy retryPolicy = Policy
                .Handle<RbpException>(e => e.StatusCode == HttpStatusCode.Conflict)
                .WaitAndRetryForeverAsync(
                    (retry, context) => retryInterval,
                    (exception, i, timeSpan, context) =>
                    {
                        if (context["request"] is Interactions.InteractionRequest<AcquireIngestStateRequest, AcquireIngestStateResponse> interactionRequest)
                        {
                            interactionRequest.OnRetry(exception);
                        }
                    });

            return circuitBreakerPolicy.WrapAsync(retryPolicy);
        }

        public IAsyncPolicy OpinionPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak)
        {
            // The timeout is read once, when the policy is built. Pessimistic mode makes the
            // caller get a timeout exception after that span even if the wrapped delegate ignores
            // cancellation.
            AsyncTimeoutPolicy timeoutPolicy = Policy.TimeoutAsync(
                CalculateTimeout(_tpPolicy),
                TimeoutStrategy.Pessimistic);

            AsyncCircuitBreakerPolicy policy = Policy
                .Handle<Exception>(e => !(e is TaskCanceledException) && HasRbpExceptionWith503or521StatusCode(e))
                .CircuitBreakerAsync(noOfAllowableExceptions, durationOfBreak);

            return timeoutPolicy.WrapAsync(policy);
        }

        private TimeSpan CalculateTimeout(IRequireThreatProtectionPolicy tpPolicy)
        {
            try
            {
                return tpPolicy.ProvideThreatProtection().Timeout;
            }
            catch (Exception)
            {
                // Any exception from the provider is traced and replaced by the three-second
                // default rather than rethrown.
                _tracer.Trace(ConnectionEventIds.TpPolicyTimoutNotFound);

                return DefaultTimeout;
            }
        }
        
        private TimeSpan DefaultTimeout => TimeSpan.FromSeconds(3);

        public IAsyncPolicy BaseCircuitBreakerPolicy(int noOfAllowableExceptions, TimeSpan durationOfBreak)
        {
            // RbpExceptions and cancellations are excluded, so only other failures, such as
            // transport errors, are counted. With noOfAllowableExceptions set to 2, two
            // consecutive counted failures open the circuit for durationOfBreak.
            return Policy
                .Handle<Exception>(e => !(e is TaskCanceledException) && !(e is RbpException))
                .CircuitBreakerAsync(noOfAllowableExceptions, durationOfBreak);
        }

        private bool HasRbpExceptionWith503or521StatusCode(Exception e)
        {
            return e is RbpException rbpException &&
                   (rbpException.StatusCode == HttpStatusCode.ServiceUnavailable ||
                    rbpException.StatusCode == (HttpStatusCode)521);
        }
    }
}
