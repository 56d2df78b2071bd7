/*
 * Wraps an ingest-state lookup request so that callers can attach success, exception and retry
 * callbacks for its response.
 */
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public class AcquireIngestionStateInteractionRequest: InteractionRequest<AcquireIngestStateRequest, AcquireIngestStateResponse>
{
    public AcquireIngestionStateInteractionRequest(AcquireIngestStateRequest request): base(request)
    {
    }
}
