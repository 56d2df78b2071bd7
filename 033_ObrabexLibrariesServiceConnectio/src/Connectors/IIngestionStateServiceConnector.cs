/*
 * Declares two async calls: one acquires ingestion state together with a lock, and one updates
 * that state. Each call hands its response back through the InteractionRequest instead of the
 * returned Task.
 */
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    public interface IIngestionStateServiceConnector
    {
        Task AcquireIngestionStateAndLockAsync(InteractionRequest<AcquireIngestStateRequest, AcquireIngestStateResponse> ingestionRequest, CancellationToken cancellationToken);

        Task UpdateIngestStateAsync(InteractionRequest<UpdateIngestStateRequest, UpdateIngestStateResponse> updateRequest, CancellationToken cancellationToken);
    }
}
