using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    /// <summary>
    /// V2 ingestion: the state is held by the server. Current days are sent oldest first, then
    /// historical days newest first; after each accepted day its cursor moves and the state is
    /// stored, and the pass stops at the first day the server did not accept, or while Outlook is
    /// in use (the rate is throttled); a later pass goes on from the stored cursors.
    /// </summary>
    internal sealed class IngestionV2Processor : IIngestionProcessor
    {
        private readonly NameSpace _nameSpace;
        private readonly IRbpServer _rbpServer;
        private readonly IMailFinder _mailFinder;
        private readonly IIngestionStateHandler _stateHandler;
        private readonly IIngestionRateAccessor _ingestionRate;
        private readonly ITraceSource<AddinEventIds> _tracer;

        public IngestionV2Processor(NameSpace nameSpace, IRbpServer rbpServer, IMailFinder mailFinder, IIngestionStateHandler stateHandler, IIngestionRateAccessor ingestionRate, ITraceSource<AddinEventIds> tracer)
        {
            _nameSpace = nameSpace;
            _rbpServer = rbpServer;
            _mailFinder = mailFinder;
            _stateHandler = stateHandler;
            _ingestionRate = ingestionRate;
            _tracer = tracer;
        }

        private static string Version => AuthServerProfile.ClientVersion.ToDateString();

        public void Process(CancellationToken cancellationToken)
        {
            try
            {
                _tracer.Trace(AddinEventIds.IngestingProcessStart);
                var state = _stateHandler.LockIngestionAsync(Version).GetAwaiter().GetResult();
                var dates = new DateGenerator().DatesFrom(state);
                _tracer.Trace(AddinEventIds.IngestionDatesFound, dates.Current.Count + dates.Historical.Count);
                if (Ingest(dates.Current, ref state, (s, d) => s.State.CurrentCursor = d, cancellationToken))
                {
                    Ingest(dates.Historical, ref state, (s, d) => s.State.HistoricalCursor = d, cancellationToken);
                }
            }
            catch (System.Exception e)
            {
                _tracer.Trace(AddinEventIds.UnexpectedIngestionError, e.Message);
            }
        }

        /// <summary>False when cancelled, throttled or a day was not accepted.</summary>
        private bool Ingest(ConcurrentStack<DateTime> dates, ref StateInformation state, Action<StateInformation, DateTime> moveCursor, CancellationToken cancellationToken)
        {
            while (dates.TryPop(out var date))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    _tracer.Trace(AddinEventIds.IngestionCancelled);
                    return false;
                }
                if (!_ingestionRate.AllowIngest)
                {
                    return false;
                }
                // Whole days: the generated dates carry the time of day they were counted from.
                if (!IngestionDay.Ingest(_nameSpace, _mailFinder, _rbpServer, _tracer, date.Date, cancellationToken))
                {
                    return false;
                }
                moveCursor(state, date);
                state = _stateHandler.UpdateStateAsync(state, Version).GetAwaiter().GetResult();
            }
            return true;
        }
    }
}
