/*
 * Asynchronous auto-reset event. Each Set completes exactly one queued waiter in first-in,
 * first-out order. When no one is waiting, Set instead stores a single signal that the next
 * WaitAsync consumes at once. Both methods share the queue and the flag under one lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// The AsyncAutoResetEvent class
    /// </summary>
    public class AsyncAutoResetEvent
    {
        /// <summary>
        /// One already-completed task is handed to every caller that consumes a stored signal.
        /// </summary>
        private static readonly Task s_completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waits = new Queue<TaskCompletionSource<bool>>();
        /// <summary>
        /// At most one signal is stored, so several Set calls with no waiters collapse into one
        /// release.
        /// </summary>
        private bool _signaled;

        /// <summary>
        /// Waits for signaling async.
        /// </summary>
        /// <returns>A Task.</returns>
        public Task WaitAsync()
        {
            Task wait;
            lock (_waits)
            {
                if (_signaled)
                {
                    _signaled = false;
                    wait = s_completed;
                }
                else
                {
                    var tcs = new TaskCompletionSource<bool>();
                    _waits.Enqueue(tcs);
                    wait = tcs.Task;
                }
            }

            return wait;
        }

        /// <summary>
        /// Sets that this event was signaled.
        /// </summary>
        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waits)
            {
                if (_waits.Count > 0)
                {
                    toRelease = _waits.Dequeue();
                }
                else if (!_signaled)
                {
                    _signaled = true;
                }
            }

            // The result is set outside the lock, so continuations that run synchronously never
            // execute while the lock is held.
            toRelease?.SetResult(true);
        }
    }
}
