/*
 * Wraps an opinion request so that callers can attach callbacks for its GetOpinionResponse.
 */
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public class RbpInteractionOpinionRequest: InteractionRequest<GetOpinionRequest, GetOpinionResponse>
{
    public RbpInteractionOpinionRequest(GetOpinionRequest request) : base(request)
    {
    }
}
