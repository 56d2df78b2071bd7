/*
 * Handles ingestion process events by forwarding processed mail to an IRbpServer, keeping only the
 * IngestedMail items, tracing their count and sending them in one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Libraries.IngestionLibrary.Contract;
using Obrabex.Libraries.IngestionLibrary.Logging;
using Obrabex.Libraries.IngestionLibrary.Models;

namespace Obrabex.Libraries.IngestionLibrary
{
    public sealed class RbpServerTask : IHandleIngestionProcessEvent
    {
        private readonly IRbpServer _rbpServer;
        private readonly ITraceWrapper _trace;

        public RbpServerTask(IRbpServer rbpServer, ITraceWrapper trace)
        {
            _rbpServer = rbpServer;
            _trace = trace;
        }

        public async Task LoadProcessed(IEnumerable<IngestableMail> ingestedMailItems)
        {
            // A null input becomes an empty list, and items of other types are dropped.
            var data = ingestedMailItems?.OfType<IngestedMail>().ToList() ?? new List<IngestedMail>();
            _trace.Trace(IngestEventIds.IngestSentToServer, data.Count);
            // An empty batch is still traced with a count of zero but is not sent.
            if (data.Count > 0)
                await _rbpServer.SendRbpMessage(data);
        }
    }
}
