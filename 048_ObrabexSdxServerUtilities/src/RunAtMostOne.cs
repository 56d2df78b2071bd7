using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Ensures at most one job per key is executed, and optionally allows concurrent runs for the same key to share the result.
	/// </summary>
	public class RunAtMostOne<K>
	{
		readonly bool _reuseResults;
		readonly Dictionary<K, TaskInfo> _running;

		class TaskInfo
		{
			/// <summary>
			/// Created at count 0 and released once by the owner when it finishes; each waiter
			/// takes it and then hands it back, so everyone waiting for that run is let through.
			/// </summary>
			public SemaphoreSlim Lock;
			public volatile object Result;
			public volatile ExceptionDispatchInfo Exception;
			public bool Canceled;
		}

		/// <summary>
		/// Defaults to true.
		/// </summary>
		public RunAtMostOne(IEqualityComparer<K> comparer = null)
			: this(true, comparer)
		{ }

		public RunAtMostOne(bool reuseResults, IEqualityComparer<K> comparer = null)
		{
			_reuseResults = reuseResults;
			_running = new Dictionary<K, TaskInfo>(comparer);
		}

		public bool IsRunning(K key)
		{
			lock (_running)
				return _running.ContainsKey(key);
		}

		/// <summary>
		/// Run a task based on "job", queueing if already running
		/// </summary>
		public async Task<T> RunAsync<T>(K key, Func<Task<T>> job, CancellationToken cancel = default)
		{
			while (true)
			{
				cancel.ThrowIfCancellationRequested();
				bool owner;
				TaskInfo running;
				lock (_running)
				{
					// The entry is claimed under the dictionary lock, so exactly one caller per
					// key becomes owner.
					if (!_running.TryGetValue(key, out running))
					{
						owner = true;
						_running[key] = running = new TaskInfo { Lock = new SemaphoreSlim(0, 1) };
					}
					else
						owner = false;
				}

				if (owner)
				{
					// is owner
					try
					{
						var result = await job().ConfigureAwait(false);

						running.Result = result;

						return result;
					}
					catch (Exception x)
					{
						// A run counts as canceled only when the owner's own token fired; waiters
						// then retry rather than see this caller's cancellation.
						running.Canceled = x is OperationCanceledException && cancel.IsCancellationRequested;
						running.Exception = ExceptionDispatchInfo.Capture(x);
						throw;
					}
					finally
					{
						// Release comes before removal, so waiters already holding this TaskInfo
						// are woken even though new callers create a fresh entry.
						running.Lock.Release();

						lock (_running)
							_running.Remove(key);
					}
				}

				bool hasLock = false;
				try
				{
					while (true)
					{
						// The one-day timeout only makes the wait loop again; cancellation while
						// waiting throws OperationCanceledException.
						if (hasLock = await running.Lock.WaitAsync(TimeSpan.FromDays(1), cancel).ConfigureAwait(false))
						{
							// We got it (!) and the owner is no longer running the job
							// This should catch requests that came in while we got the lock

							if (running.Canceled || !_reuseResults)
								break; // retry from beginning

							// A shared failure is rethrown with its original stack trace.
							running.Exception?.Throw();
							return (T)running.Result;
						}
						else
							cancel.ThrowIfCancellationRequested();
					}
				}
				finally
				{
					// Passing the semaphore back lets the next waiter of the same run see the
					// result too.
					if (hasLock)
						running.Lock.Release();
				}
			}
		}

		/// <summary>
		/// Run a task based on "job", queueing if already running
		/// </summary>
		public T Run<T>(K key, Func<T> job, CancellationToken cancel = default)
		{
			while (true)
			{
				bool owner;
				TaskInfo running;
				lock (_running)
				{
					if (!_running.TryGetValue(key, out running))
					{
						owner = true;
						_running[key] = running = new TaskInfo { Lock = new SemaphoreSlim(0, 1) };
					}
					else
						owner = false;
				}

				if (owner)
				{
					// is owner
					try
					{
						// Unlike RunAsync, the token is not checked before starting; it only
						// affects waiting and the Canceled flag.
						var result = job();

						running.Result = result;

						return result;
					}
					catch (Exception x)
					{
						running.Canceled = x is OperationCanceledException && cancel.IsCancellationRequested;
						running.Exception = ExceptionDispatchInfo.Capture(x);
						throw;
					}
					finally
					{
						running.Lock.Release();

						lock (_running)
							_running.Remove(key);
					}
				}

				bool hasLock = false;
				try
				{
					while (true)
					{
						if (hasLock = running.Lock.Wait(TimeSpan.FromDays(1), cancel))
						{
							// We got it (!) and the owner is no longer running the job
							// This should catch requests that came in while we got the lock

							if (running.Canceled)
								break; // retry from beginning

							if (!_reuseResults)
								break; // retry from beginning

							running.Exception?.Throw();
							return (T)running.Result;
						}
						else
							cancel.ThrowIfCancellationRequested();
					}
				}
				finally
				{
					if (hasLock)
						running.Lock.Release();
				}
			}
		}
	}
}
