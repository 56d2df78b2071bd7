using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// The AsyncManualResetEvent class
    /// </summary>
    public class AsyncManualResetEvent
    {
        /// <summary>
        /// Volatile so that WaitAsync and Reset always read the most recent instance after a swap.
        /// </summary>
        private volatile TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        /// <summary>
        /// Wait the event asynchronously
        /// </summary>
        /// <returns>A task representing the waiting process</returns>
        public Task WaitAsync() { return _tcs.Task; }

        /// <summary>
        /// Set the event manually
        /// </summary>
        public void Set()
        {
            _tcs.TrySetResult(true);
        }

        /// <summary>
        /// Reset the event
        /// </summary>
        public void Reset()
        {
            // A new source is installed only if the current one has completed. The
            // compare-exchange retries when another thread swapped it first, so an uncompleted
            // source is never replaced and pending waiters are never lost.
            while (true)
            {
                var tcs = _tcs;
                if (!tcs.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref _tcs, new TaskCompletionSource<bool>(), tcs) == tcs)
                    return;
            }
        }
    }

}
