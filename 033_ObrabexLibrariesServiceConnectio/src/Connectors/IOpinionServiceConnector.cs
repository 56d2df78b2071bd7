/*
 * Declares opinion lookups for a single request or for a collection of them.
 * OpinionServiceConnector implements both, and results or exceptions reach callers through each
 * InteractionRequest.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    public interface IOpinionServiceConnector
    {
        Task MakeRbpOpinionRequestAsync(InteractionRequest<GetOpinionRequest, GetOpinionResponse> opinionRequest, CancellationToken cancellationToken);

        Task MakeRbpOpinionRequestsAsync(IEnumerable<InteractionRequest<GetOpinionRequest, GetOpinionResponse>> opinionRequests, CancellationToken cancellationToken);
    }
}
