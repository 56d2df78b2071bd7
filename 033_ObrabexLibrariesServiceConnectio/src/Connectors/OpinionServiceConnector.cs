/*
 * Sends GetOpinion calls to the RBP service, either singly or as a batch. Each public method first
 * asks IRbpClientProvider for a client. When a client comes back, each request is wrapped in an
 * ExecutionContext whose TaskToPerform delegate calls that client, and IServiceExecutor runs the
 * contexts. When the provider yields an exception instead, the connector passes that exception to
 * each request's OnException and sends nothing. The tracer records each stage with a
 * ConnectionEventIds value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Extras.DynamicProxy;
using Obrabex.Libraries.ServiceConnections.Executors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    /// <summary>
    /// When the container has interception enabled for this type, Autofac routes calls through the
    /// interceptor registered under this name before they reach these methods.
    /// </summary>
    [Intercept("OpinionValidator")]
    internal sealed class OpinionServiceConnector : IOpinionServiceConnector
    {
        public OpinionServiceConnector(
            IServiceExecutor<GetOpinionRequest, GetOpinionResponse> serviceExecutor,
            IRbpClientProvider rbpClientProvider,
            ITraceSource<ConnectionEventIds> tracer)
        {
            _serviceExecutor = serviceExecutor;
            _rbpClientProvider = rbpClientProvider;
            _tracer = tracer;
        }

        public async Task MakeRbpOpinionRequestAsync(InteractionRequest<GetOpinionRequest, GetOpinionResponse> opinionRequest, CancellationToken cancellationToken)
        {
            _tracer.Trace(ConnectionEventIds.OpinionRequestStart);

            // Match runs only one branch: the first when a client was provided, the second with
            // the provider's exception. Both branches return tasks, and awaiting the Match result
            // waits for whichever branch ran.
            await _rbpClientProvider.ProvideRbpClient()
                .Match(
                    async rbpClient =>
                    {
                        _tracer.Trace(ConnectionEventIds.GetOpinionRequest, rbpClient.BaseAddress, opinionRequest.Request.Sender,
                            opinionRequest.Request.OpinionContextId);

                        await ExecuteOpinionRequest(opinionRequest, cancellationToken, rbpClient);
                    },
                    async exception => { await Task.Run(() => { opinionRequest.OnException(exception); }, cancellationToken); });
        }

        public async Task MakeRbpOpinionRequestsAsync(IEnumerable<InteractionRequest<GetOpinionRequest, GetOpinionResponse>> opinionRequests, CancellationToken cancellationToken)
        {
            _tracer.Trace(ConnectionEventIds.OpinionRequestStartMultiple);

            // One client serves every request in the batch. If no client can be provided, every
            // request receives the same exception object.
            await _rbpClientProvider.ProvideRbpClient()
                .Match(async rbpClient => { await ExecuteOpinionRequests(opinionRequests, cancellationToken, rbpClient); },
                    async exception =>
                    {
                        await Task.Run(
                            () => { opinionRequests.ToList().ForEach(x => { x.OnException(exception); }); },
                            cancellationToken);
                    });
        }

        private async Task ExecuteOpinionRequest(InteractionRequest<GetOpinionRequest, GetOpinionResponse> opinionRequest, CancellationToken cancellationToken, IRbpServiceClient rbpClient)
        {
            _tracer.Trace(ConnectionEventIds.OpinionConvertingRequest);

            // The call is kept in a delegate, so nothing is sent until the executor invokes
            // TaskToPerform. Each invocation builds a fresh GetOpinion request from
            // opinionRequest.Request.
            var executionContext =
                new ExecutionContext<GetOpinionRequest, GetOpinionResponse>
                {
                    Context = opinionRequest,
                    TaskToPerform = () => rbpClient.ExecuteAsync(f => f.GetOpinion(opinionRequest.Request), cancellationToken),
                };

            _tracer.Trace(ConnectionEventIds.OpinionExecutingRequest);
            await _serviceExecutor.ExecuteAsync(executionContext, cancellationToken);
        }

        private async Task ExecuteOpinionRequests(IEnumerable<InteractionRequest<GetOpinionRequest, GetOpinionResponse>> opinionRequests, CancellationToken cancellationToken, IRbpServiceClient rbpClient)
        {
            _tracer.Trace(ConnectionEventIds.OpinionConvertingRequests);

            var contexts = new List<ExecutionContext<GetOpinionRequest, GetOpinionResponse>>();
            // Each lambda captures its own request parameter, so every context's delegate targets
            // the right request. For example, three requests give three contexts in the same
            // order, and all three go together to the batch overload of ExecuteAsync.
            opinionRequests.ToList().ForEach(request =>
            {
                contexts.Add(new ExecutionContext<GetOpinionRequest, GetOpinionResponse>
                {
                    Context = request,
                    TaskToPerform = () => rbpClient.ExecuteAsync(f => f.GetOpinion(request.Request), cancellationToken),
                });
            });

            // The same OpinionExecutingRequest event is traced for single and batch execution.
            _tracer.Trace(ConnectionEventIds.OpinionExecutingRequest);
            await _serviceExecutor.ExecuteAsync(contexts, cancellationToken);
        }

        /// <summary>
        /// These fields are set once in the constructor. The connector keeps no client between
        /// calls and asks the provider for one on every call.
        /// </summary>
        private readonly IServiceExecutor<GetOpinionRequest, GetOpinionResponse> _serviceExecutor;
        private readonly IRbpClientProvider _rbpClientProvider;
        private readonly ITraceSource<ConnectionEventIds> _tracer;
    }
}
