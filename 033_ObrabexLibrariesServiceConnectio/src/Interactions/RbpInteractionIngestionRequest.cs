/*
 * Wraps a batch of put-message items as an ingestion interaction. Before the base class stores the
 * batch as Request, it passes every item through the RemoveSensitiveCaptures extension.
 * OnRbpException is an extra callback that receives an IngestionRequestException typed to a single
 * item.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.ServiceConnections.Extensions;
using Obrabex.Libraries.ServiceConnections.Models;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Libraries.ServiceConnections.Interactions;

public class RbpInteractionIngestionRequest : InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>
{

    public Action<IngestionRequestException<PutMessageInformation>> OnRbpException { get; set; } = _ => { };

    public RbpInteractionIngestionRequest(IEnumerable<PutMessageInformation> requests) : base(RemoveSensitiveCaptures(requests))
    {
    }

    /// <summary>
    /// Runs RemoveSensitiveCaptures on each item through the ForEach extension, and whatever
    /// ForEach returns becomes the stored Request.
    /// </summary>
    private static IEnumerable<PutMessageInformation> RemoveSensitiveCaptures(IEnumerable<PutMessageInformation> requests)
    {
        return requests.ForEach(x => x.RemoveSensitiveCaptures());
    }
}
