using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Helper task functions from:
	/// https://blogs.msdn.microsoft.com/pfxteam/2012/02/11/building-async-coordination-primitives-part-6-asyncqueuet/
	/// </summary>
	public static class TaskHelper
	{
		/// <summary>
		/// Obtains a Task that wraps another Task but that enables cancellation of the wait.
		/// The resulting Task will complete when the wrapped Task completes or when cancellation is requested.
		/// Returns a <see cref="Task"/> that's bound to the target <paramref name="task"/>.
		/// Note that this doesn't affect the 
		/// wrapped Task in any way.  If cancellation triggers the awaiting of the wrapped task, the wrapped
		/// task will still run to completion.
		/// Returns a task that requires observation if the target <paramref name="task"/>  requires observation, but 
		/// otherwise doesn't require observation untill cancellation is requested.
		/// If cancellation is requested any attempts to await the target <paramref name="task"/> will throw
		/// a <see cref="OperationCanceledException">TaskCanceledExceptionException</see> inside the returned task.
		/// </summary>
		public static Task WithCancellation(this Task task, CancellationToken cancellationToken)
		{
			// A null or already finished task is returned as is; a null input gives a null result,
			// not a faulted task.
			if (task == null || task.IsCompleted)
			{
				return task;
			}

			try
			{
				// An already cancelled token wins over a running task, and no registration is
				// made.
				if (cancellationToken.IsCancellationRequested)
				{
					return Task.FromCanceled(cancellationToken);
				}
				// A token that can never be cancelled needs no wrapper, so the original task is
				// returned.
				if (!cancellationToken.CanBeCanceled)
				{
					return task;
				}

				// Unwrap turns the Task<Task> from WhenAny into one task that completes with the
				// winner's state.
				return withCancellationCore(task, cancellationToken).Unwrap();
			}
			catch (Exception ex)
			{
				// If the arguments are not valid
				return Task.FromException(ex);
			}
		}

		/// <summary>
		/// Obtains a Task that wraps another Task but that enables cancellation of the wait.
		/// The resulting Task will complete when the wrapped Task completes or when cancellation is requested.
		/// </summary>
		/// <param name="task">The task for which we're creating the wrapper.</param>
		/// <param name="cancellationToken">The token source from which to create a CancellationToken.</param>
		/// <returns>
		/// Returns a <see cref="Task{TResult}"/> that's bound to the target <paramref name="task"/>.
		/// Note that this doesn't affect the 
		/// wrapped Task in any way.  If cancellation triggers the awaiting of the wrapped task, the wrapped
		/// task will still run to completion.
		/// </returns>
		/// Returns a task that requires observation if the target <paramref name="task"/>  requires observation, but 
		/// otherwise doesn't require observation untill cancellation is requested.
		/// <returns> 
		/// If cancellation is requested any attempts to await the target <paramref name="task"/> will throw
		/// a <see cref="OperationCanceledException">TaskCanceledExceptionException</see> inside the returned task.
		/// </returns>
		public static Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
		{
			if (task == null || task.IsCompleted)
			{
				return task;
			}

			try
			{
				if (cancellationToken.IsCancellationRequested)
				{
					return Task.FromCanceled<T>(cancellationToken);
				}
				if (!cancellationToken.CanBeCanceled)
				{
					return task;
				}

				return withCancellationCore(task, cancellationToken).Unwrap();
			}
			catch (Exception ex)
			{
				// If the arguments are not valid
				return Task.FromException<T>(ex);
			}
		}

		/// <summary>Efficiently allows for a Task to be canceled.</summary>
		/// <param name="task">The Task to which cancellation should be applied.</param>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		/// <returns>A Task that represents the cancellable async operation.</returns>
		private async static Task<Task<T>> withCancellationCore<T>(this Task<T> task, CancellationToken cancellationToken)
		{
			// This implementation has been taken from a MSDN blog 
			// (see https://blogs.msdn.microsoft.com/pfxteam/2011/11/10/cancelling-outstanding-asynchronous-operations/).
			// Since we want to return the cancellation task at this level too, this implementation has been expanded 
			// and the returned task in the calling method has been unwrapped.
			var cancellationTaskSource = new TaskCompletionSource<T>();
			// Registration is disposed once either task wins, so a later cancel cannot touch this
			// source; the input task keeps running and is never cancelled.
			using (cancellationToken.Register(() => cancellationTaskSource.TrySetCanceled(cancellationToken)))
			{
				// WhenAny returns whichever task finished first; the caller unwraps it, so the
				// result carries either the input's outcome or a cancellation.
				return await Task.WhenAny(task, cancellationTaskSource.Task).ConfigureAwait(false);
			}
		}

		/// <summary>Efficiently allows for a Task to be canceled.</summary>
		/// <param name="task">The Task to which cancellation should be applied.</param>
		/// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
		/// <returns>A Task that represents the cancellable async operation.</returns>
		private async static Task<Task> withCancellationCore(this Task task, CancellationToken cancellationToken)
		{
			// This implementation has been taken from a MSDN blog 
			// (see https://blogs.msdn.microsoft.com/pfxteam/2011/11/10/cancelling-outstanding-asynchronous-operations/).
			// Since we want to return the cancellation task at this level too, this implementation has been expanded 
			// and the returned task in the calling method has been unwrapped.
			var cancellationTaskSource = new TaskCompletionSource<object>();
			using (cancellationToken.Register(() => cancellationTaskSource.TrySetCanceled(cancellationToken)))
			{
				return await Task.WhenAny(task, cancellationTaskSource.Task).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Convert a <see cref="CancellationToken"/> to a <see cref="Task"/>, e.g.
		/// to enable using the <see cref="TaskHelper"/>.
		/// The task will be canceled when the token is canceled.
		/// </summary>
		public static Task AsTask(this CancellationToken token)
		{
			var tcs = new TaskCompletionSource<object>();
			// The registration is never disposed, so the callback stays on the token for the
			// token's lifetime; a token that is never cancelled leaves this task pending forever.
			token.Register(() => tcs.TrySetCanceled(), false);
			return tcs.Task;
		}

		/// <summary>Creates a Task that has failed.</summary>
		/// <param name="exception">The exception with which the Task should fail.</param>
		/// <returns>The failed Task.</returns>
		public static Task FromAsyncException(Exception exception)
		{
			if (exception == null) throw new ArgumentNullException("exception");
			ExceptionDispatchInfo ei = ExceptionDispatchInfo.Capture(exception);
			// Running the throwing delegate synchronously leaves the task already faulted on
			// return, with the captured stack kept by ExceptionDispatchInfo.
			var t = new Task(() => ei.Throw());
			t.RunSynchronously(); // in case we're calling Task.FromException from within a task
			return t;
		}

		/// <summary>Creates a Task that has failed but whose TResult type is not known.</summary>
		/// <param name="exception">The exception with which the Task should fail.</param>
		/// <returns>The failed Task.</returns>
		public static Task<TResult> FromAsyncException<TResult>(Exception exception)
		{
			if (exception == null) throw new ArgumentNullException("exception");
			ExceptionDispatchInfo ei = ExceptionDispatchInfo.Capture(exception);
			// The second throw never runs; it lets the lambda compile as a Func returning TResult.
			var t = new Task<TResult>(() => { ei.Throw(); throw exception; });
			t.RunSynchronously(); // in case we're calling Task.FromException from within a task
			return t;
		}

		/// <summary>
		/// The equivalent of Task.WhenAll, but we want the first exception not the last
		/// https://stackoverflow.com/a/28963415
		/// </summary>
		public static async Task<Task> WhenAllCancelOnFirstAsync(IReadOnlyCollection<Task> tasks, CancellationTokenSource csSource)
		{
			// Wait for first one to end
			var first = await Task.WhenAny(tasks).ConfigureAwait(false);

			// Cancel the rest
			csSource.Cancel();

			// Wait for everything to settle
			await Task.WhenAny(Task.WhenAll(tasks)).ConfigureAwait(false);

			// Return with the first one and it's eventual exception
			return first;
		}

		/// <summary>
		/// Does a WhenAll but doesn't throw I guess 
		/// </summary>
		public static async Task<bool> WhenAllNoThrowAsync(this ICollection<Task> tasks)
		{
			if (tasks == null)
				return true;

			// WhenAny around WhenAll waits for every task but never throws; the completed WhenAll
			// is then checked for a fault. A cancelled task counts as success here, since only
			// IsFaulted is tested.
			var t = await Task.WhenAny(Task.WhenAll(tasks)).ConfigureAwait(false);
			return !t.IsFaulted;
		}

		#region Us listening started into syncontext probably ---- 
		/// <summary>
		/// https://blogs.msdn.microsoft.com/pfxteam/2012/01/20/await-synchronizationcontext-and-console-apps/
		/// </summary>
		/// <param name="task"></param>
		public static void RunSync(Func<Task> task)
		{
			// Capture the previous 'current' context
			var oldContext = SynchronizationContext.Current;

			// Set the context
			var synch = new ExclusiveSynchronizationContext();
			// Continuations of the awaited work post back to this context and so run on the
			// calling thread inside the message loop.
			SynchronizationContext.SetSynchronizationContext(synch);

			try
			{
				synch.Post(async (_) =>
				{
					try
					{
						// Make the call
						await task();
					}
					catch (Exception e)
					{
						// The captured exception is rethrown by BeginMessageLoop after the
						// callback returns, so the caller sees the original stack.
						synch.InnerException = ExceptionDispatchInfo.Capture(e);
						throw; // execution is back into BeginMessageLoop, so original will be overwritten?
					}
					finally
					{
						// Runs on success and on failure, so the loop always ends once the work
						// settles.
						synch.EndMessageLoop();
					}
				}, null);

				synch.BeginMessageLoop();
			}
			finally
			{
				// The previous context is restored even when the loop rethrows.
				SynchronizationContext.SetSynchronizationContext(oldContext);
			}
		}

		/// <summary>
		/// https://blogs.msdn.microsoft.com/pfxteam/2012/01/20/await-synchronizationcontext-and-console-apps/
		/// </summary>
		/// <param name="task"></param>
		public static T RunSync<T>(Func<Task<T>> task)
		{
			// Capture the previous 'current' context
			var oldContext = SynchronizationContext.Current;

			// Set the context
			var synch = new ExclusiveSynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(synch);

			// ret is written by the posted callback on this same thread before the loop ends, so
			// reading it after the loop sees the result.
			T ret = default;
			try
			{
				synch.Post(async (_) =>
				{
					try
					{
						// Make the call
						ret = await task();
					}
					catch (Exception e)
					{
						synch.InnerException = ExceptionDispatchInfo.Capture(e);
						throw; // execution is back into BeginMessageLoop, so original will be overwritten?
					}
					finally
					{
						synch.EndMessageLoop();
					}
				}, null);

				synch.BeginMessageLoop();
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(oldContext);
			}

			// On failure the loop has thrown already, so this is only reached on success.
			return ret;
		}

		/// <summary>
		/// https://blogs.msdn.microsoft.com/pfxteam/2012/01/20/await-synchronizationcontext-and-console-apps/
		/// </summary>
		private class ExclusiveSynchronizationContext : SynchronizationContext
		{
			private bool done;

			private readonly AutoResetEvent workItemsWaiting = new AutoResetEvent(false);
			private readonly Queue<Tuple<SendOrPostCallback, object>> items = new Queue<Tuple<SendOrPostCallback, object>>();

			public ExceptionDispatchInfo InnerException { get; set; }

			public override void Send(SendOrPostCallback d, object state)
			{
				// Send would have to block for work that only this same thread could run.
				throw new NotSupportedException("We cannot send to our same thread");
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				lock (items)
				{
					items.Enqueue(Tuple.Create(d, state));
				}
				// Set after releasing the lock; an AutoResetEvent that is already set stays set,
				// so a post between the empty check and WaitOne is not lost.
				workItemsWaiting.Set();
			}

			/// <summary>
			/// This is called from an async continuation; done should be last thing in the queue
			/// </summary>
			public void EndMessageLoop()
			{
				// done is set through the queue, not directly, so work posted before this call
				// still runs first.
				Post(_ => done = true, null);
			}

			/// <summary>
			/// Runs on the original thread
			/// </summary>
			public void BeginMessageLoop()
			{
				while (!done)
				{
					// Get next
					Tuple<SendOrPostCallback, object> task = null;
					lock (items)
					{
						if (items.Count > 0)
						{
							task = items.Dequeue();
						}
					}

					if (task != null)
					{
						// An exception escaping an item here, other than through InnerException,
						// ends the loop and goes straight to the caller.
						task.Item1(task.Item2);

						// If we have an exception thrown by RunSync wrapper task...
						if (InnerException != null) // the exception that was captured by the .Post wrapper callback
							InnerException.Throw(); // rethrow
					}
					else
					{
						// Blocks while the queue is empty until the next Post.
						workItemsWaiting.WaitOne();
					}
				}
			}

			public override SynchronizationContext CreateCopy()
			{
				// Copies share this instance so every continuation lands on the single queue.
				return this;
			}
		}

		public struct SynchronizationContextRemover : INotifyCompletion
		{
			/// <summary>
			/// With no context there is nothing to remove and the await goes on inline.
			/// </summary>
			public bool IsCompleted => SynchronizationContext.Current == null;

			public void OnCompleted(Action continuation)
			{
				// The context is cleared while the continuation runs, so code after the await does
				// not post back to it; the previous context is restored afterwards.
				var prevContext = SynchronizationContext.Current;
				try
				{
					SynchronizationContext.SetSynchronizationContext(null);
					continuation();
				}
				finally
				{
					SynchronizationContext.SetSynchronizationContext(prevContext);
				}
			}

			public SynchronizationContextRemover GetAwaiter()
			{
				return this;
			}
			public void GetResult()
			{ }
		}

		/// <summary>
		/// Returns a struct that can be awaited to disable any existing sync context the thread is operating on, 
		/// e.g. to allow for 'even numbered tasks' executing on the async worker pool rather than the running message loop, which can dead lock.
		/// </summary>
		public static SynchronizationContextRemover RemoveSynchronizationContext()
		{
			return new SynchronizationContextRemover();
		}
		#endregion ---
		#region Interleaved ---

		/// <summary>
		/// Takes a set of tasks, which will complete in any order.  Returns a set of buckets, which can be await'd in the desired order
		/// Remember to always await these tasks because there will be unobserved exceptions if they're not, method returns what the input didn't
		/// All tasks passed in are awaited, so no need to wait for them anywhere)
		/// </summary>
		public static Task<Task<T>>[] Interleaved<T>(this IEnumerable<Task<T>> tasks)
		{
			// The input is enumerated once here; an empty input gives an empty array.
			var inputTasks = tasks.ToList();
			var buckets = new TaskCompletionSource<Task<T>>[inputTasks.Count];
			var results = new Task<Task<T>>[buckets.Length];
			for (int i = 0; i < buckets.Length; i++)
			{
				buckets[i] = new TaskCompletionSource<Task<T>>();
				results[i] = buckets[i].Task;
			}

			int nextTaskIndex = -1;
			Action<Task<T>> continuation = completed =>
			{
				// Each completion takes the next bucket slot, so bucket 0 gets the first task to
				// finish, bucket 1 the second and so on; the counter starts at -1 so the first
				// increment gives 0.
				var bucket = buckets[Interlocked.Increment(ref nextTaskIndex)];
				// The completed task itself is the result, so faults and cancellations reach the
				// awaiting code when it awaits the inner task.
				bucket.TrySetResult(completed); // don't raise exceptions here, it worked out
			};

			// As each of the input tasks complete, add them to the result
			foreach (var inputTask in inputTasks)
			{
				// ExecuteSynchronously keeps the bucket handoff on the completing thread, with no
				// extra scheduling.
				inputTask.ContinueWith(continuation, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
			}

			return results;
		}
		#endregion ---
		#region RegisteredWaitHandle ---

		/// <summary>
		/// Allows to Wait Async until the specifed WaitHandle has finished waiting
		/// https://github.com/dotnet/corefx/issues/12725
		/// </summary>
		public static async Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout, CancellationToken cancellationToken)
		{
			RegisteredWaitHandle registeredHandle = null;
			CancellationTokenRegistration tokenRegistration = default;
			try
			{
				var tcs = new TaskCompletionSource<bool>();

				// executeOnlyOnce is true, so the callback fires once: true when signalled, false
				// on timeout.
				registeredHandle = ThreadPool.RegisterWaitForSingleObject(handle,
					(state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut), tcs,
					millisecondsTimeout, true);

				// Cancellation makes the await throw TaskCanceledException rather than return
				// false.
				tokenRegistration = cancellationToken.Register(
					state => ((TaskCompletionSource<bool>)state).TrySetCanceled(),
					tcs);

				return await tcs.Task;
			}
			finally
			{
				// Unregistering in finally frees the thread pool wait even after a timeout or
				// cancellation.
				registeredHandle?.Unregister(null); // Unregister waitObject from ThreadPool
				tokenRegistration.Dispose();
			}
		}

		/// <summary>
		/// Like the version above, except takes a timespan rather than a specifed.  -1 = indefinitely
		/// </summary>
		public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
		{
			// Casting to int overflows for spans past about 24.8 days; TimeSpan of -1 ms gives -1,
			// meaning wait forever.
			return handle.WaitOneAsync((int)timeout.TotalMilliseconds, cancellationToken);
		}

		/// <summary>
		/// Like the version above, except takes a timespan rather than a specifed.  -1 = indefinitely
		/// </summary>
		public static Task<bool> WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
		{
			// -1 waits with no timeout; only the signal or the token ends it.
			return handle.WaitOneAsync(-1, cancellationToken);
		}
		#endregion ---
		#region TaskFactory helpers etc -------
		/// <summary>
		/// to fix Task.Factory.StartNew which creates a Task<Task<T>> and its awkward to do
		/// </summary>
		public static Task<T> StartNew<T>(Func<Task<T>> function, CancellationToken cancellationToken,
		                                   TaskCreationOptions options = TaskCreationOptions.DenyChildAttach, TaskScheduler scheduler = null)
		{
			// If they actually need to return a Task<Task<T>>, then they need to not have an async function
			return Task.Factory.StartNew(function, cancellationToken, options, scheduler ?? TaskScheduler.Default).Unwrap();
		}

		public static Task StartNew(Func<Task> function, CancellationToken cancellationToken, 
		                             TaskCreationOptions options = TaskCreationOptions.DenyChildAttach, TaskScheduler scheduler = null)
		{
			// Unwrap gives the inner async work's task; without it the result would complete when
			// the delegate returned its task, not when that task finished.
			return Task.Factory.StartNew(function, cancellationToken, options, scheduler ?? TaskScheduler.Default).Unwrap();
		}

		public static Task<T> StartNewLong<T>(Func<Task<T>> function, CancellationToken cancellationToken,
		                                       TaskCreationOptions options = TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler scheduler = null)
		{
			// If they actually need to return a Task<Task<T>>, then they need to not have an async function
			return Task.Factory.StartNew(function, cancellationToken, options, scheduler ?? TaskScheduler.Default).Unwrap();
		}

		public static Task StartNewLong(Func<Task> function, CancellationToken cancellationToken, 
		                                 TaskCreationOptions options = TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler scheduler = null)
		{
			return Task.Factory.StartNew(function, cancellationToken, options, scheduler ?? TaskScheduler.Default).Unwrap();
		}
#endregion ---
	}
}
