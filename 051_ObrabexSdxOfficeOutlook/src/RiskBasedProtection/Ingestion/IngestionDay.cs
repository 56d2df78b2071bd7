using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Common.Diagnostics;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>One day of ingestion shared by the V1 and V2 processors: read the Sent Mail tree, send what was found.</summary>
    internal static class IngestionDay
    {
        /// <summary>
        /// Reads mail from start to the next midnight (clipped to now) and sends it; true when the
        /// server accepted it (an empty day counts as sent).
        /// </summary>
        public static bool Ingest(NameSpace nameSpace, IMailFinder mailFinder, IRbpServer rbpServer, ITraceSource<AddinEventIds> tracer, DateTime start, CancellationToken cancellationToken)
        {
            var end = start.Date.AddDays(1);
            if (end > DateTime.Now)
            {
                end = DateTime.Now;
            }
            var query = "[ReceivedTime]>'" + start.ToLocalTime().ToString("g") + "' AND [ReceivedTime]<'" + end.ToLocalTime().ToString("g") + "'";
            var mails = new List<IngestedMail>();
            tracer.Trace(AddinEventIds.IngestingForMailOnDay, query);
            tracer.Trace(AddinEventIds.PriorToIngestionRead);
            using (var session = RedemptionSession.CreateSession())
            using (var sentMail = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).WithComCleanup())
            {
                mailFinder.ProcessFolder(session, sentMail.Resource, mails, query, start, end, cancellationToken);
            }
            tracer.Trace(AddinEventIds.AfterIngestionRead, mails.Count);
            tracer.Trace(AddinEventIds.PriorToIngestionSend);
            var sent = rbpServer.SendRbpMessage(mails, cancellationToken).GetAwaiter().GetResult();
            tracer.Trace(AddinEventIds.AfterIngestionSend, mails.Count);
            return sent;
        }
    }
}
