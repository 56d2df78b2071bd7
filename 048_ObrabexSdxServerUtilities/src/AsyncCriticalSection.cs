using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// The AsyncCriticalSection class
    /// </summary>
    public class AsyncCriticalSection : IDisposable
    {
        /// <summary>
        /// Initial count 1 and maximum 1: at most one holder at a time. A Release beyond the
        /// maximum would throw SemaphoreFullException.
        /// </summary>
        readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1,1);
        /// <summary>
        /// -1 ms is the infinite timeout accepted by SemaphoreSlim.Wait and WaitAsync.
        /// </summary>
        static readonly TimeSpan s_minusOne = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Run the specified asynchronous task exclusively and asynchronously
        /// <param name="timeout">Timeout for acquiring the exclusivity</param>
        /// <param name="callbackAsync">Asynchronous task to run</param>
        /// <param name="cancel">Cancellation token</param>
        /// ```csharp
        /// var mutex=new AsyncCriticalSection();
        /// await mutex.RunAsync(TimeSpan.FromSeconds(1), async ()=>await Task.Delay(1000));
        /// ```
        /// </summary>
        public async Task RunAsync(TimeSpan timeout, Func<Task> callbackAsync, CancellationToken cancel = default(CancellationToken))
        {
            // True only once the semaphore was actually acquired, so the finally releases only a
            // slot this call holds. If cancellation throws while waiting, it stays false and
            // nothing is released.
            bool release = false;
            try
            {
                release = await _semaphore.WaitAsync(timeout, cancel).ConfigureAwait(false);
                if (!release)
                    throw new TimeoutException();
                await callbackAsync().ConfigureAwait(false);
            }
            finally
            {
                if (release)
                    _semaphore.Release();
            }
        }

        /// <summary>
        /// Run the specified asynchronous task exclusively and asynchronously
        /// <param name="timeout">Timeout for acquiring the exclusivity</param>
        /// <param name="callbackAsync">Asynchronous task to run</param>
        /// <param name="cancel">Cancellation token</param>
        /// ```csharp
        /// var mutex=new AsyncCriticalSection();
        /// var result=await mutex.RunAsync(TimeSpan.FromSeconds(1), async ()=> { await Task.Delay(1000); return "Done";});
        /// ```
        /// </summary>
        public async Task<T> RunAsync<T>(TimeSpan timeout, Func<Task<T>> callbackAsync, CancellationToken cancel = default(CancellationToken))
        {
            // Same acquisition and release rule as the non-generic overload. The result is
            // returned only after the finally has released the semaphore.
            bool release = false;
            try
            {
                release = await _semaphore.WaitAsync(timeout, cancel).ConfigureAwait(false);
                if (!release)
                    throw new TimeoutException();
                return await callbackAsync().ConfigureAwait(false);
            }
            finally
            {
                if (release)
                    _semaphore.Release();
            }
        }

        /// <summary>
        /// Run the specified task exclusively
        /// <param name="timeout">Timeout for acquiring the exclusivity</param>
        /// <param name="callback">Task to run</param>
        /// <param name="cancel">Cancellation token</param>
        /// ```csharp
        /// var mutex=new AsyncCriticalSection();
        /// mutex.Run(TimeSpan.FromSeconds(1), () => Thread.Sleep(1000));
        /// ```
        /// </summary>
        public void Run(TimeSpan timeout, Action callback, CancellationToken cancel = default(CancellationToken))
        {
            // Blocking variant. Wait throws OperationCanceledException on cancellation before the
            // callback runs, leaving release false.
            bool release = false;
            try
            {
                release = _semaphore.Wait(timeout, cancel);
                if (!release)
                    throw new TimeoutException();
                callback();
            }
            finally
            {
                if (release)
                    _semaphore.Release();
            }
        }

        /// <summary>
        /// Run the specified task exclusively
        /// <param name="timeout">Timeout for acquiring the exclusivity</param>
        /// <param name="callback">Task to run</param>
        /// <param name="cancel">Cancellation token</param>
        /// ```csharp
        /// var mutex=new AsyncCriticalSection();
        /// var result=mutex.Run(TimeSpan.FromSeconds(1), ()=>{ Thread.Sleep(1000); return "Done";});
        /// ```
        /// </summary>
        public T Run<T>(TimeSpan timeout, Func<T> callback, CancellationToken cancel = default(CancellationToken))
        {
            bool release = false;
            try
            {
                release = _semaphore.Wait(timeout, cancel);
                if (!release)
                    throw new TimeoutException();
                return callback();
            }
            finally
            {
                if (release)
                    _semaphore.Release();
            }
        }

        /// <summary>Asynchronous version of `RunAsync(TimeSpan timeout, ...)` with infinite timeout for acquiring exclusivity.</summary>
        public Task RunAsync(Func<Task> callbackAsync, CancellationToken cancel = default(CancellationToken))
            => RunAsync(s_minusOne, callbackAsync, cancel);

        /// <summary>Asynchronous version of `RunAsync(TimeSpan timeout, ...)` with infinite timeout for acquiring exclusivity.</summary>
        public Task<T> RunAsync<T>(Func<Task<T>> callbackAsync, CancellationToken cancel = default(CancellationToken))
            => RunAsync(s_minusOne, callbackAsync, cancel);

        /// <summary>Same as `Run(TimeSpan timeout, ...)` with infinite timeout for acquiring exclusivity.</summary>
        public void Run(Action callback, CancellationToken cancel = default(CancellationToken))
            => Run(s_minusOne, callback, cancel);

        /// <summary>Same as `Run(TimeSpan timeout, ...)` with infinite timeout for acquiring exclusivity.</summary>
        public T Run<T>(Func<T> callback, CancellationToken cancel = default(CancellationToken))
            => Run(s_minusOne, callback, cancel);

        /// <summary>
        /// Release underlying OS resources.
        /// </summary>
        public void Dispose()
        {
            // Any later Run or RunAsync call will fail on the disposed semaphore.
            _semaphore?.Dispose();
        }
    }
}
