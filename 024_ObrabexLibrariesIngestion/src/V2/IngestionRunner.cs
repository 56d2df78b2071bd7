namespace Obrabex.Libraries.Ingestion.V2
{
    using System;
    using System.Threading;
    using Common.Diagnostics;
    using Logging;

    /// <summary>One ingestion pass; the token is cancelled when the runner is cancelled.</summary>
    public interface IIngestionProcessor
    {
        void Process(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Runs the processor on a background thread, once or after each interval until cancelled.
    /// </summary>
    public sealed class IngestionRunner : IIngestionRunner
    {
        private readonly IIngestionProcessor _processor;
        private readonly ITraceSource<IngestEventIds> _tracer;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Thread _thread;

        public IngestionRunner(IIngestionProcessor processor, ITraceSource<IngestEventIds> tracer)
        {
            _processor = processor;
            _tracer = tracer;
        }

        public bool IsAlive => _thread != null && _thread.IsAlive;

        public Thread Execute(TimeSpan interval)
        {
            _tracer.Trace(IngestEventIds.IngestStartIntervalTrigger, interval);
            return Start(token =>
            {
                while (!token.WaitHandle.WaitOne(interval))
                {
                    _processor.Process(token);
                }
            });
        }

        public Thread Execute()
        {
            return Start(_processor.Process);
        }

        public void Cancel()
        {
            _tracer.Trace(IngestEventIds.IngestStopIntervalTrigger);
            _cancellation.Cancel();
        }

        private Thread Start(Action<CancellationToken> run)
        {
            // A fresh source only after a Cancel, so Cancel stops every run started before it.
            if (_cancellation.IsCancellationRequested)
            {
                _cancellation = new CancellationTokenSource();
            }

            CancellationToken token = _cancellation.Token;
            _thread = new Thread(() => run(token)) { IsBackground = true, Priority = ThreadPriority.Lowest };
            _thread.Start();
            return _thread;
        }
    }
}
