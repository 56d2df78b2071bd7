/*
 * Sends batches of put-message records to the ingestion service through an RBP client, for one
 * interaction request or for several. Each public method first asks the client provider for a
 * client. If that succeeds, it wraps each request in an execution context whose task calls
 * PutMessage with that request's records, then hands the contexts to the shared service executor.
 * If it fails, the provider's exception goes to each request's OnException callback. One client is
 * obtained per public call and shared by every context built in that call.
 */
namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    using Obrabex.Common.Diagnostics;
    using Obrabex.Libraries.ServiceConnections.Executors;
    using Obrabex.Libraries.ServiceConnections.Interactions;
    using Obrabex.Libraries.ServiceConnections.Logging;
    using Obrabex.Libraries.ServiceConnections.Rbp;
    using Obrabex.Sdx.Rbp.Client.Models;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal sealed class IngestionServiceConnector : IIngestionServiceConnector
    {
        private readonly IServiceExecutor<IEnumerable<PutMessageInformation>, PutMessageResponse> _serviceExecutor;
        private readonly IRbpClientProvider _rbpClientProvider;
        private readonly ITraceSource<ConnectionEventIds> _tracer;

        public IngestionServiceConnector(
            IServiceExecutor<IEnumerable<PutMessageInformation>, PutMessageResponse> serviceExecutor,
            IRbpClientProvider rbpClientProvider,
            ITraceSource<ConnectionEventIds> tracer)
        {
            _serviceExecutor = serviceExecutor;
            _rbpClientProvider = rbpClientProvider;
            _tracer = tracer;
        }

        public async Task MakeRbpIngestionRequestAsync(InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse> ingestionRequest,
            CancellationToken cancellationToken)
        {
            _tracer.Trace(ConnectionEventIds.IngestionRequestStart);

            // The failure branch runs OnException on the thread pool through Task.Run with the
            // caller's token, so an already cancelled token can stop the callback from running at
            // all.
            await _rbpClientProvider.ProvideRbpClient().Match(
                async rbpClient => await this.ExecuteIngestionRequest(ingestionRequest, cancellationToken, rbpClient),
                async exception => await Task.Run(() => ingestionRequest.OnException(exception), cancellationToken));
        }

        public async Task MakeRbpIngestionRequestsAsync(IEnumerable<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>> ingestionRequest,
            CancellationToken cancellationToken = default)
        {
            _tracer.Trace(ConnectionEventIds.IngestionRequestStartMultiple);

            await _rbpClientProvider.ProvideRbpClient().Match(
                async rbpClient => await this.ExecuteIngestionRequests(ingestionRequest, cancellationToken, rbpClient),
                async exception => await Task.Run(() => ingestionRequest.ToList().ForEach(x => x.OnException(exception)), cancellationToken));
        }

        private async Task ExecuteIngestionRequest(
            InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse> ingestionRequest,
            CancellationToken cancellationToken,
            IRbpServiceClient rbpClient)
        {
            _tracer.Trace(ConnectionEventIds.IngestionConvertingRequest);

            // TaskToPerform is only a delegate, so PutMessage is not called here but when the
            // executor invokes it. The records are copied to an array at that moment, which
            // enumerates the request's sequence each time the delegate runs.
            var context = new Executors.ExecutionContext<IEnumerable<PutMessageInformation>, PutMessageResponse>
            {
                Context = ingestionRequest,
                TaskToPerform = () => rbpClient.ExecuteAsync(f =>
                {
                    _tracer.Trace(ConnectionEventIds.IngestionSendingPutMessage);
                    return f.PutMessage(ingestionRequest.Request.ToArray());
                }, cancellationToken)
            };

            _tracer.Trace(ConnectionEventIds.IngestionExecutingRequest);
            await _serviceExecutor.ExecuteAsync(context, cancellationToken);
        }

        private async Task ExecuteIngestionRequests(
            IEnumerable<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>> ingestionRequest,
            CancellationToken cancellationToken,
            IRbpServiceClient rbpClient)
        {
            _tracer.Trace(ConnectionEventIds.IngestionConvertingRequests);

            var contexts = new List<Executors.ExecutionContext<IEnumerable<PutMessageInformation>, PutMessageResponse>>();

            ingestionRequest.ToList().ForEach(request =>
            {
                // Each closure captures its own request, so every context sends only that
                // request's records, and the contexts keep the input order.
                contexts.Add(new Executors.ExecutionContext<IEnumerable<PutMessageInformation>, PutMessageResponse>
                {
                    Context = request,
                    TaskToPerform = () => rbpClient.ExecuteAsync(f =>
                    {
                        _tracer.Trace(ConnectionEventIds.IngestionSendingPutMessage);
                        return f.PutMessage(request.Request.ToArray());
                    }, cancellationToken)
                });
            });

            _tracer.Trace(ConnectionEventIds.IngestionExecutingRequest);
            // The whole list goes to the executor's multi-context overload in one call; how the
            // contexts are scheduled is left to the executor.
            await _serviceExecutor.ExecuteAsync(contexts, cancellationToken);
        }
    }
}
