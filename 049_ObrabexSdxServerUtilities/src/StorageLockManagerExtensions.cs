using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Server.Utilities;

namespace Obrabex.Sdx.Server.Utilities
{
	public static class StorageLockManagerExtensions
	{
		public static Task<IStorageLock> AcquireAsync(this IStorageLockManager manager, string resource, TimeSpan expiration, CancellationToken cancel)
		{
			return manager.AcquireAsync(resource, expiration, lockNamePrefix: null, cancel);
		}

		public static Task<IStorageLock> AcquireOrWaitAsync(this IStorageLockManager manager, string resource, TimeSpan expiration, CancellationToken cancel)
		{
			return manager.AcquireOrWaitAsync(resource, expiration, lockNamePrefix: null, cancel);
		}

		/// <summary>
		/// Runs an asynchronous function in a storage lock.
		/// The lock is automatically extended even if the action takes longer than the initial expiration interval.
		/// This method throws a <see cref="System.Threading.Tasks.TaskCanceledException"/> if the lock cannot be taken before the cancellation token is triggered.
		/// </summary>
		/// <param name="resource"> The identifier of the resource that needs to be serialized. </param>
		/// <param name="expiration"> The initial expiration interval. </param>
		/// <param name="workAsync"> The critical section asynchronous action. This will receive the active <see cref="IStorageLock"/> so that it can check for its status. </param>
		/// <param name="cancellation"> A cancellation token. </param>
		public static Task<T> RunInLockAsync<T>(this IStorageLockManager manager, string resource, TimeSpan expiration, string lockNamePrefix, Func<IStorageLock, CancellationToken, Task<T>> workAsync, CancellationToken cancellation)
		{
			return manager.RunInLockAsync<T>(resource, expiration, lockNamePrefix, workAsync, onWaitAsync: null, cancellation);
		}

		public static Task<T> RunInLockAsync<T>(this IStorageLockManager manager, string resource, TimeSpan expiration, Func<IStorageLock, CancellationToken, Task<T>> workAsync, CancellationToken cancellation)
		{
			return manager.RunInLockAsync<T>(resource, expiration, lockNamePrefix: null, workAsync, onWaitAsync: null, cancellation);
		}

		public static async Task<T> RunInLockAsync<T>(this IStorageLockManager manager, string resource, TimeSpan expiration, string lockNamePrefix, Func<IStorageLock, CancellationToken, Task<T>> workAsync, Func<IStorageLock, TimeSpan, Task> onWaitAsync, CancellationToken cancellation)
		{
			while (true)
			{
				// Acquire a lock (this will throw TaskCanceledException if the cancellation is triggered)
				var lck = await manager.AcquireOrWaitAsync(resource, expiration, lockNamePrefix, onWaitAsync, cancellation).ConfigureAwait(false);
				using (lck)
				using (var cs = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
				{
					// Acquisition can finish just as cancellation fires. Throwing here still
					// releases the lock through the using block.
					cancellation.ThrowIfCancellationRequested();

					// By the time the lock was acquired we could have only partially spent the specified expiration.
					// Before running the workload function, we need to prorate the time interval for how long the lock will be valid.

					var estimatedRemainingExpiration = lck.ExpiresIn - manager.Consistency;
					// Too little validity is left to run safely. Continuing disposes this lock
					// through the using blocks and acquires it again.
					if (estimatedRemainingExpiration <= TimeSpan.Zero)
					{
						// Expired already; retry.
						continue;
					}

					// Renewal starts after a fifth of the time left once the Consistency margin is
					// subtracted, then repeats every fifth of the full remaining time, each capped
					// at 3 minutes. For example, ExpiresIn 60 s and Consistency 10 s give a first
					// renewal at 10 s, then every 12 s.
					var autorenewDelay = atMost3Minutes(TimeSpan.FromMilliseconds(estimatedRemainingExpiration.TotalMilliseconds / 5));
					var autorenewInterval = atMost3Minutes(TimeSpan.FromMilliseconds(lck.ExpiresIn.TotalMilliseconds / 5));
					using (var autorenewTimer = new Timer((_) =>
					{
						// Trigger renewal
						try
						{
							// A failed or throwing renewal cancels the linked token, so the work
							// sees the lock loss through its token while the caller's token stays
							// untouched.
							if (!lck.Renew()) cs.Cancel(); // Cancel just in case;
						}
						catch { try { cs.Cancel(throwOnFirstException: false); } catch { } }
					}, state: null, autorenewDelay, autorenewInterval))
					{
						try
						{
							return await workAsync(lck, cs.Token);
						}
						finally
						{
							// Stops renewals before the timer and lock are disposed, so no renewal
							// is started on a released lock.
							autorenewTimer.Change(Timeout.Infinite, Timeout.Infinite);
						}
					}
				}
			}
		}

		public static Task<IStorageLock> AcquireOrWaitAsync(this IStorageLockManager manager, string resource, TimeSpan expiration, string lockNamePrefix, CancellationToken cancellation)
		{
			return manager.AcquireOrWaitAsync(resource, expiration, lockNamePrefix, onWaitAsync: null, cancellation);
		}

		public static async Task<IStorageLock> AcquireOrWaitAsync(this IStorageLockManager manager, string resource, TimeSpan expiration, string lockNamePrefix, Func<IStorageLock, TimeSpan, Task> onWaitAsync, CancellationToken cancellation)
		{
			// A tenth of the requested expiration, capped at 3 minutes: 60 s gives 6 s, one hour
			// gives 180 s.
			var wait = atMost3Minutes(TimeSpan.FromSeconds(expiration.TotalSeconds / 10));
			while (true)
			{
				var lck = await manager.AcquireAsync(resource, expiration, lockNamePrefix, cancellation);
				if (lck.IsAcquired) return lck;

				var estimatedRemainingTime = lck.ExpiresIn;
				// The wait is a tenth of the holder's remaining time, capped at 3 minutes, so 30 s
				// left means a 3 s wait. An ExpiresIn of 1 ms or less falls back to the wait based
				// on the requested expiration.
				var timeToWait = estimatedRemainingTime > TimeSpan.FromMilliseconds(1) ? atMost3Minutes(TimeSpan.FromSeconds(estimatedRemainingTime.TotalSeconds / 10)) : wait;

				// If we need to wait, see if somebody wants to know the estimated time.
				if (onWaitAsync != null)
				{
					// The callback takes the place of the delay, so how long to pause is up to the
					// callback.
					await onWaitAsync(lck, timeToWait);
				}
				else
				{
					await Task.Delay(timeToWait, cancellation);
				}
			}
		}

		private static TimeSpan atMost3Minutes(TimeSpan ts) => ts > TimeSpan.FromMinutes(3) ? TimeSpan.FromMinutes(3) : ts;
	}
}
