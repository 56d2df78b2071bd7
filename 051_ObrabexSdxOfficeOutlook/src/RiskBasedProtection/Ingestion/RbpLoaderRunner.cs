using System;
using System.Threading;
using Obrabex.Libraries.IngestionLibrary;
using Obrabex.Libraries.Ingestion.V2;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    /// <summary>
    /// V1 ingestion as the add-in's runner: 025's RbpLoader runs the processor on its own thread
    /// at the interval it was made with, until the runner is cancelled.
    /// </summary>
    internal sealed class RbpLoaderRunner : IIngestionRunner
    {
        private readonly RbpLoader _loader;
        private readonly ManualResetEventSlim _stop;
        private Thread _thread;

        public RbpLoaderRunner(RbpLoader loader, ManualResetEventSlim stop)
        {
            _loader = loader;
            _stop = stop;
        }

        public bool IsAlive => _thread != null && _thread.IsAlive;

        public Thread Execute(TimeSpan interval)
        {
            return _thread = _loader.CreateExecutor().StartLoading();
        }

        /// <summary>One pass: the loader's loop ends after it, as the stop event is set first.</summary>
        public Thread Execute()
        {
            _stop.Set();
            return Execute(TimeSpan.Zero);
        }

        public void Cancel()
        {
            _stop.Set();
        }
    }
}
