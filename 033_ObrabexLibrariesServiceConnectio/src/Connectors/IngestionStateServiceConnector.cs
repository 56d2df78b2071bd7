/*
 * Sends ingestion-state acquire and update requests to a remote service on behalf of the current
 * user. Each public method first traces a start event and then asks the client provider for a
 * service client. On success, it builds an execution context whose deferred task makes the service
 * call, and hands that context to the executor for that operation. On failure, the provider's
 * exception goes to the interaction request's OnException handler instead. The user principal name
 * is read inside the deferred call, not when the connector is built.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Executors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Libraries.ServiceConnections.Rbp;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    internal sealed class IngestionStateServiceConnector : IIngestionStateServiceConnector
    {
        /// <summary>
        /// One executor per operation, because each executor is typed to exactly one request and
        /// response pair.
        /// </summary>
        private readonly IServiceExecutor<AcquireIngestStateRequest, AcquireIngestStateResponse> _acquireStateServiceExecutor;
        private readonly IServiceExecutor<UpdateIngestStateRequest, UpdateIngestStateResponse> _updateStateServiceExecutor;
        private readonly IRbpClientProvider _rbpClientProvider;
        private readonly IRequireUserAccountInfo _requireUserAccountInfo;
        private readonly ITraceSource<ConnectionEventIds> _tracer;

        public IngestionStateServiceConnector(
            IServiceExecutor<AcquireIngestStateRequest, AcquireIngestStateResponse> acquireStateServiceExecutor,
            IServiceExecutor<UpdateIngestStateRequest, UpdateIngestStateResponse> updateStateServiceExecutor,
            IRbpClientProvider rbpClientProvider,
            IRequireUserAccountInfo requireUserAccountInfo,
            ITraceSource<ConnectionEventIds> tracer)
        {
            _acquireStateServiceExecutor = acquireStateServiceExecutor;
            _updateStateServiceExecutor = updateStateServiceExecutor;
            _rbpClientProvider = rbpClientProvider;
            _requireUserAccountInfo = requireUserAccountInfo;
            _tracer = tracer;
        }

        public async Task AcquireIngestionStateAndLockAsync(
            InteractionRequest<AcquireIngestStateRequest, AcquireIngestStateResponse> ingestionRequest, 
            CancellationToken cancellationToken)
        {
            _tracer.Trace(ConnectionEventIds.IngestionAcquireStateRequestStart);

            // Match picks exactly one branch. Either the service call runs, or OnException runs on
            // a thread-pool task; if the token is already cancelled before that task starts, the
            // returned task is cancelled and OnException is not called.
            await _rbpClientProvider
                .ProvideRbpClient()
                .Match(
                    async rbpClient => await ExecuteAcquireIngestionStateAndLock(ingestionRequest, cancellationToken, rbpClient),
                    async exception => await Task.Run(() => ingestionRequest.OnException(exception), cancellationToken));
        }

        public async Task UpdateIngestStateAsync(InteractionRequest<UpdateIngestStateRequest, UpdateIngestStateResponse> updateRequest,
            CancellationToken cancellationToken)
        {            
            // Traced before the client is provided, so it is logged even when the provider returns
            // an exception.
            _tracer.Trace(ConnectionEventIds.IngestionUpdateStateStart);

            await _rbpClientProvider
                .ProvideRbpClient()
                .Match(
                    async rbpClient => await ExecuteUpdateIngestState(updateRequest, cancellationToken, rbpClient),
                    async exception => await Task.Run(() => updateRequest.OnException(exception), cancellationToken));
        }
        
        private async Task ExecuteAcquireIngestionStateAndLock(
            InteractionRequest<AcquireIngestStateRequest, AcquireIngestStateResponse> ingestionRequest,
            CancellationToken cancellationToken, IRbpServiceClient rbpClient)
        {
            // TaskToPerform is only a delegate, so nothing reaches the service until the executor
            // invokes it. If UserAccountInfo is null, the null-conditional yields a null principal
            // name, which is passed on as null. If it holds another type, the cast throws
            // InvalidCastException.
            var executionContext = new ExecutionContext<AcquireIngestStateRequest, AcquireIngestStateResponse>
            {
                Context = ingestionRequest,
                TaskToPerform = () =>
                    rbpClient.ExecuteAsync<AcquireIngestStateResponse>(f =>
                            f.AcquireIngestState(((UserRegistrationInfo)_requireUserAccountInfo.UserAccountInfo)?.UserPrincipalName, ingestionRequest.Request),
                        cancellationToken)
            };

            _tracer.Trace(ConnectionEventIds.IngestionExecutingAcquireStateRequest);
            // Awaiting the executor makes the public method complete only after the executor has
            // finished with the context.
            await _acquireStateServiceExecutor.ExecuteAsync(executionContext, cancellationToken);
        }
        
        private async Task ExecuteUpdateIngestState(
            InteractionRequest<UpdateIngestStateRequest, UpdateIngestStateResponse> updateRequest,
            CancellationToken cancellationToken, IRbpServiceClient rbpClient)
        {
            // Mirrors the acquire path: same principal lookup and deferred call shape, but with
            // the update operation and its own executor.
            var updateData = new ExecutionContext<UpdateIngestStateRequest, UpdateIngestStateResponse>
            {
                Context = updateRequest, 
                TaskToPerform = () => 
                    rbpClient.ExecuteAsync<UpdateIngestStateResponse>(f => 
                            f.UpdateIngestState(((UserRegistrationInfo)_requireUserAccountInfo.UserAccountInfo)?.UserPrincipalName, updateRequest.Request),
                        cancellationToken)
            };
            
            // Traced after the context is built and just before the executor runs it, marking the
            // hand-off rather than the service result.
            _tracer.Trace(ConnectionEventIds.IngestionExecutingStateStateRequest);
            await _updateStateServiceExecutor.ExecuteAsync(updateData, cancellationToken);
        }
    }
}
