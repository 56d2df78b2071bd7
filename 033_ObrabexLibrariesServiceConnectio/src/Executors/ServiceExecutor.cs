/*
 * Runs ExecutionContexts under a circuit breaker and reports each outcome to the context's
 * callbacks. One breaker is created per executor instance and is shared by every call made through
 * that instance, whether the call is single or part of a batch. ExecuteContext turns every
 * exception into an OnException callback and a false result, so failures reach the caller through
 * the callbacks rather than as thrown exceptions.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Extensions;
using Obrabex.Libraries.SessionRequirements;
using Polly;
using Polly.CircuitBreaker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Obrabex.Libraries.ServiceConnections.Executors
{
    internal class ServiceExecutor<T1, T2> : IServiceExecutor<T1, T2>
    {
        private readonly ITraceSource<ConnectionEventIds> _tracer;
        private readonly AsyncCircuitBreakerPolicy _circuitBreaker;
        protected const int AllowableExceptions = 1;
        protected const int DurationOfBreakInMinutes = 1;

        public ServiceExecutor(ITraceSource<ConnectionEventIds> tracer, IRequireThreatProtectionPolicy tpPolicy)
        {
            _tracer = tracer;

            // With AllowableExceptions at 1, a single non-cancellation failure opens the circuit
            // for one minute. During that minute every call fails fast, and the breaker's
            // rejection reaches the request's OnException.
            _circuitBreaker = Policy
                .Handle<Exception>(e => !(e is TaskCanceledException))
                .CircuitBreakerAsync(AllowableExceptions, TimeSpan.FromMinutes(DurationOfBreakInMinutes));
        }

        public async Task ExecuteAsync(ExecutionContext<T1, T2> request, CancellationToken token)
        {
           await ExecuteContext(request, token);
        }

        public async Task ExecuteAsync(IEnumerable<ExecutionContext<T1, T2>> requests,
            CancellationToken token)
        {
            try
            {
                // Each context runs on the thread pool. Reading x.Result blocks until that task
                // finishes, and an exception raised there arrives wrapped, which the filter below
                // inspects through InnerException.
                _ = await Task
                    .WhenAll(requests.Select(x => Task
                            .Run(() => ExecuteContext(x, token), token))
                        .ForEach(x => { _ = x.Result; }))
                    .ConfigureAwait(true);
            }
            catch (Exception e) when (e.InnerException is TaskCanceledException)
            {
                _tracer.Trace(ConnectionEventIds.ExecutionCancelled);
            }
        }

        protected virtual async Task<bool> ExecuteContext(ExecutionContext<T1, T2> request, CancellationToken token)
        {
            try
            {
                var response = await _circuitBreaker.ExecuteAsync(ct => request.TaskToPerform(), token);

                // OnSuccess runs only after the breaker-wrapped call returns. An exception thrown
                // by OnSuccess itself is caught below and reported through OnException as well.
                request.Context.OnSuccess(response);
                _tracer.Trace(ConnectionEventIds.ExecutionSuccess);

                return true;
            }
            catch (Exception e)
            {
                _tracer.Trace(ConnectionEventIds.ExecutionException, e);
                request.Context.OnException(e);
                
                return false;
            }
        }
    }
}
