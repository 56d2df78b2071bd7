/*
 * Wraps a stream of analytic events as an interaction whose success callback receives the upload
 * response.
 */
using System.IO;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public sealed class InteractionAnalyticEventsRequest: InteractionRequest<Stream, UploadEventsResponse>
{
    public InteractionAnalyticEventsRequest(Stream request)
    : base(request)
    {
    }
}
