using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.SessionManagement.ErrorCodes;

namespace Obrabex.Libraries.SessionManagement
{
    public sealed class SessionTaskExecutor : ISessionTaskExecutor
    {
        private readonly ITraceSource<TraceCodes> _logger;

        public SessionTaskExecutor(ITraceSource<TraceCodes> logger)
        {
            _logger = logger;
        }
        
        /// <summary>
        /// Runs the action with no condition and no initial delay: once at once, then after every
        /// delay.
        /// </summary>
        public CancellationTokenSource StartWorker(Action action, TimeSpan delay)
        {
            return StartWorkerInternal(() => true, action, TimeSpan.Zero, delay);
        }

        public CancellationTokenSource StartWorker(Func<bool> condition, Action action, TimeSpan delay)
        {
            return StartWorkerInternal(condition, action, TimeSpan.Zero, delay);
        }

        /// <summary>
        /// Runs the method supplied at the time span supplied. First performs the condition checks to invoke the action. 
        /// The first method delay is the time it waits before performing anything, this is useful to sneak in a quick
        /// process before waiting into steady state. Delay is then the time span to delay between each subsequent action, so
        /// creates a loop blocking for its duration. 
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="action"></param>
        /// <param name="dueTime"></param>
        /// <param name="delay"></param>
        private CancellationTokenSource StartWorkerInternal(Func<bool> condition, Action action, TimeSpan dueTime, TimeSpan delay)
        {
            var cancellationTokenSource = new CancellationTokenSource();

            // The async lambda makes StartNew return a task of a task; nothing awaits it, so
            // errors are seen only through the catches below.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await Task.Delay(dueTime, cancellationTokenSource.Token);

                    while (true)
                    {

                        // The condition is checked each round; when false, the round only waits.
                        if (condition())
                        {
                            // An exception from the action ends the loop for good; it is traced
                            // and the worker doesn't restart.
                            action();
                        }
                        
                        // The delay runs after the action, so the period is delay plus action
                        // time, e.g. a 60-second delay with a 5-second action gives 65 seconds.
                        await Task.Delay(delay, cancellationTokenSource.Token);
                    }
                }
                catch (TaskCanceledException)
                {
                    // Cancellation while waiting is the normal stop; a cancel during the action
                    // takes effect at the next wait.
                    _logger.Trace(TraceCodes.SessionWorkerCancelled);
                }
                catch (Exception e)
                {
                    _logger.Trace(TraceCodes.SessionWorkerError, e.Message);
                }

            }, cancellationTokenSource.Token);

            _logger.Trace(TraceCodes.SessionWorkerStarted, delay.ToString(), dueTime.ToString());
            
            return cancellationTokenSource;
        }

        /// <summary>
        /// Accepts null. Only cancels; the caller clears its own reference.
        /// </summary>
        public void StopWorker(CancellationTokenSource cancelToken)
        {
            cancelToken?.Cancel();
        }
    }
}
