/*
 * Wraps an ingest-state update request so that callers can attach callbacks for the update
 * response.
 */
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public class UpdateIngestionStateInteractionRequest : InteractionRequest<UpdateIngestStateRequest, UpdateIngestStateResponse>
{
    public UpdateIngestionStateInteractionRequest(UpdateIngestStateRequest request)
        : base(request)
    {
    }
}
