/*
 * Declares an async upload of a stream of events; the returned Task carries no value, so the
 * UploadEventsResponse reaches the caller through the InteractionRequest.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Connectors
{
    public interface IAnalyticEventsServiceConnector
    {
        Task UploadEventsRequestAsync(InteractionRequest<Stream, UploadEventsResponse> eventsRequest, CancellationToken cancellationToken);
    }
}
