using System;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Ingestion;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// V1 ingestion: the days still to ingest come from the local state file, newest first; a day
    /// the server accepted is marked completed there, so the next pass skips it.
    /// </summary>
    internal sealed class IngestionV1Processor : IIngestionProcessor
    {
        private readonly NameSpace _nameSpace;
        private readonly IStateFileProcessor _stateFileProcessor;
        private readonly IRbpServer _rbpServer;
        private readonly IMailFinder _mailFinder;
        private readonly ITraceSource<AddinEventIds> _tracer;

        public IngestionV1Processor(NameSpace nameSpace, IStateFileProcessor stateFileProcessor, IRbpServer rbpServer, IMailFinder mailFinder, ITraceSource<AddinEventIds> tracer)
        {
            _nameSpace = nameSpace;
            _stateFileProcessor = stateFileProcessor;
            _rbpServer = rbpServer;
            _mailFinder = mailFinder;
            _tracer = tracer;
        }

        public void Process(CancellationToken cancellationToken)
        {
            try
            {
                _tracer.Trace(AddinEventIds.IngestingProcessStart);
                _tracer.Trace(AddinEventIds.IngestionResetDates);
                var dates = new StateProcessor(_stateFileProcessor).ProcessingTimes().OrderByDescending(d => d).ToList();
                if (dates.Count == 0)
                {
                    _tracer.Trace(AddinEventIds.NoIngestionDates);
                    return;
                }
                _tracer.Trace(AddinEventIds.IngestionDatesFound, dates.Count);
                foreach (var date in dates)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _tracer.Trace(AddinEventIds.IngestionCancelled);
                        return;
                    }
                    if (IngestionDay.Ingest(_nameSpace, _mailFinder, _rbpServer, _tracer, date, cancellationToken))
                    {
                        MarkCompleted(date);
                    }
                }
            }
            catch (System.Exception e)
            {
                _tracer.Trace(AddinEventIds.UnexpectedIngestionError, e.Message);
            }
        }

        private void MarkCompleted(DateTime date)
        {
            var state = _stateFileProcessor.ReadFromFile();
            foreach (var process in state.IngestionProcesses.Where(p => p.Date.Date == date.Date))
            {
                process.Completed = true;
            }
            _stateFileProcessor.WriteToFile(state);
        }
    }
}
