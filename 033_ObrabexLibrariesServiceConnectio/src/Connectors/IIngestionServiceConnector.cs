/*
 * Declares sending batches of PutMessageInformation for ingestion, either one InteractionRequest
 * at a time or several in one call. Each PutMessageResponse comes back through its request object,
 * not through the returned Task.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    public interface IIngestionServiceConnector
    {
        Task MakeRbpIngestionRequestAsync(InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse> ingestionRequest, CancellationToken cancellationToken);

        /// <summary>
        /// Unlike the single-request method, this overload lets the cancellation token be left out.
        /// </summary>
        Task MakeRbpIngestionRequestsAsync(IEnumerable<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>> ingestionRequest, CancellationToken cancellationToken = default);
    }
}
