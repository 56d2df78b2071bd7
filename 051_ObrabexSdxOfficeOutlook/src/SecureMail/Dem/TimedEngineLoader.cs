/*
 * Warms up the DLP engines for a given file on a thread-pool thread and traces how long the work
 * took. Load returns as soon as the work is queued. Both success and failure are traced with the
 * file name and elapsed time, and an exception is caught and traced so it does not escape the
 * worker thread.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Dlp;
using Obrabex.Sdx.DocumentFormat.Hashing;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;
using System.Diagnostics;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal class TimedEngineLoader : IEngineLoader
    {
        private readonly ITraceSource<AddinEventIds> _tracer;

        public TimedEngineLoader(ITraceSource<AddinEventIds> tracer)
        {
            _tracer = tracer;
        }

        public void Load(string filename)
        {
            // The caller is not blocked and gets no result back, so the outcome shows only in the
            // trace.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                var stopwatch = Stopwatch.StartNew();
                try
                {
                    ActiveDEMHelper.InitDlpEngines(filename, new DocumentFormatExtractor((MinHasherConfiguration)null));

                    stopwatch.Stop();

                    _tracer.Trace(AddinEventIds.InitDlpEnginesSuccess, filename, stopwatch.Elapsed);
                }
                catch (Exception ex)
                {
                    stopwatch.Stop();

                    _tracer.Trace(AddinEventIds.InitDlpEnginesFail, filename, stopwatch.Elapsed, ex);
                }
            });
        }
    }
}
