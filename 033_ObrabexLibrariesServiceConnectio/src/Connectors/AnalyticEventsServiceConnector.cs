/*
 * Uploads a stream of analytic events through an RBP service client. The client provider returns
 * either a client or an exception. With a client, the upload is wrapped as a deferred call in an
 * ExecutionContext and passed to the injected service executor. With an exception, the exception
 * goes straight to the request's OnException callback and no upload is attempted.
 */
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Obrabex.Libraries.ServiceConnections.Executors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    internal sealed class AnalyticEventsServiceConnector : IAnalyticEventsServiceConnector
    {
        private readonly IServiceExecutor<Stream, UploadEventsResponse> _serviceExecutor;
        private readonly IRbpClientProvider _rbpClientProvider;

        public AnalyticEventsServiceConnector(
            IServiceExecutor<Stream, UploadEventsResponse> serviceExecutor,
            IRbpClientProvider rbpClientProvider)
        {
            _serviceExecutor = serviceExecutor;
            _rbpClientProvider = rbpClientProvider;
        }

        public async Task UploadEventsRequestAsync(InteractionRequest<Stream, UploadEventsResponse> eventsRequest, CancellationToken cancellationToken)
        {
            // Match runs one of its two branches, and the returned Task completes when that
            // branch's async delegate completes.
            await _rbpClientProvider.ProvideRbpClient().Match<Task>(
                async rbpClient =>
                {
                    await ExecuteUploadEvents(eventsRequest, cancellationToken, rbpClient);
                },
                async exception =>
                {
                    // Because the token is passed to Task.Run, an already cancelled token stops
                    // the callback from being started, and the await then throws instead of
                    // reporting the provider's exception.
                    await Task.Run(() =>
                    {
                        eventsRequest.OnException(exception);
                    }, cancellationToken);
                });
        }

        private async Task ExecuteUploadEvents(
            InteractionRequest<Stream, UploadEventsResponse> eventsRequest,
            CancellationToken cancellationToken,
            IRbpServiceClient rbpClient)
        {
            // TaskToPerform is a factory, not a started call. In the shown ServiceExecutor it is
            // invoked inside that executor's circuit breaker, and Context receives OnSuccess or
            // OnException from there.
            var context = new ExecutionContext<Stream, UploadEventsResponse>
            {
                Context = eventsRequest,
                TaskToPerform = () => rbpClient.ExecuteAsync(
                    f => f.UploadEvents(eventsRequest.Request),
                    cancellationToken)
            };

            await _serviceExecutor.ExecuteAsync(context, cancellationToken);
        }
    }
}
