using System;
using System.Threading;
using Obrabex.Libraries.IngestionLibrary.Contract;

namespace Obrabex.Libraries.IngestionLibrary
{
    public sealed class RbpLoader
    {
        private readonly IIngestionProcessor _processor;
        private readonly ManualResetEventSlim _runUntilSet;
        private readonly TimeSpan _ingestionInterval;

        public RbpLoader(IIngestionProcessor processor, ManualResetEventSlim runUntilSet, TimeSpan ingestionInterval)
        {
            _processor = processor;
            _runUntilSet = runUntilSet;
            _ingestionInterval = ingestionInterval;
        }

        public RbpLoader SignalEventsTo(IHandleIngestionEvents ingestionEvents)
        {
            _processor.AcceptIngestionEvents(ingestionEvents);
            return this;
        }

        public RbpLoader SignalEventsTo(IHandleIngestionProcessEvent processEvents)
        {
            _processor.AcceptIngestionProcessEvents(processEvents);
            return this;
        }

        public IngestExecutor CreateExecutor()
        {
            return new IngestExecutor(_processor, _runUntilSet, _ingestionInterval);
        }

        public sealed class IngestExecutor
        {
            private readonly IIngestionProcessor _processor;
            private readonly ManualResetEventSlim _runUntilSet;
            private readonly TimeSpan _ingestionInterval;
            private readonly Mutex _running = new Mutex();

            internal IngestExecutor(IIngestionProcessor processor, ManualResetEventSlim runUntilSet, TimeSpan ingestionInterval)
            {
                _processor = processor;
                _runUntilSet = runUntilSet;
                _ingestionInterval = ingestionInterval;
            }

            /// <summary>
            /// this method starts the loading on a new thread, so that it doesn't block the main thread
            /// and provides a safe place to loop.
            /// </summary>
            public Thread StartLoading()
            {
                // Lowest priority keeps ingestion from competing with foreground work.
                var thread = new Thread(SafeIngest)
                {
                    Priority = ThreadPriority.Lowest,
                    Name = "Ingestion Thread"
                };
                thread.Start();
                return thread;
            }

            /// <summary>
            /// this method repeatedly runs the processor until the stop event is set,
            /// waiting for the ingestion interval between runs. After a failed run the
            /// loader waits up to 2 minutes for the next run instead of 1 second.
            /// </summary>
            private void SafeIngest()
            {
                // Starting at one second means the first pass waits at most one second for the
                // mutex; later passes wait as long as the last result chose.
                var sleepTime = TimeSpan.FromSeconds(1);
                do
                {
                    //a maximum of 1 ingestor should be running (if it isn't, it'll pick up where it left off)
                    // - multi-process would be undesirable as we wouldn't want two servers to be harvesting the same reporting data.
                    if (_running.WaitOne(sleepTime))
                    {
                        // Executors made from one loader share this processor, so the lock keeps
                        // runs on it serial even across executors with separate mutexes.
                        lock (_processor)
                        {
                            // True keeps the wait at one second; false widens it to two minutes,
                            // the back-off before the next attempt after a failed run.
                            sleepTime = _processor.StartIngestingFrom()
                                ? TimeSpan.FromSeconds(1)
                                : TimeSpan.FromMinutes(2);
                        }

                        // Released on the same thread that acquired it, as a Mutex requires; an
                        // exception from the processor skips this and ends the thread with the
                        // mutex held.
                        _running.ReleaseMutex();

                        // The mutex wait above returns at once on this thread, so the back-off is waited here (ends early on stop).
                        if (sleepTime > TimeSpan.FromSeconds(1))
                            _runUntilSet.Wait(sleepTime);
                    }
                } while (!(_runUntilSet.Wait(_ingestionInterval)));
            }
        }
    }
}
