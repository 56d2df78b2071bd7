using System;
using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream Thread
	/* Streaming thread class */
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:StreamThread"]/*' />
	internal class StreamThread : IStreamThread, IDisposable
	{
		/// <summary>
		/// Starts signalled so a new worker reports not in use; Start resets it to mark the worker
		/// busy.
		/// </summary>
		ManualResetEvent _completed = new ManualResetEvent(true);
		AutoResetEvent _start = new AutoResetEvent(false);
		ThreadStart _work;
		ManualResetEvent _terminate;
		Thread _thread;
		Exception _ex;
		bool _disposed = false;

		public StreamThread(ManualResetEvent terminate)
		{
			_terminate = terminate;
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThread.Start(ThreadStart)"]/*' />	
		public void Start(ThreadStart ps)
		{
			// IsUsed throws ObjectDisposedException once disposed, so a disposed worker is never
			// restarted.
			if (IsUsed)
			{
				throw new InvalidOperationException("Thread is already running");
			}

			// Reset comes before _start is set, so IsUsed reads true before the worker can pick up
			// the task.
			_completed.Reset();
			_work = ps;

			// The OS thread is created on the first Start only and then reused for later tasks.
			if (_thread == null)
			{
				_thread = new Thread(new ThreadStart(ThreadFunc));
				_thread.IsBackground = true;
				_thread.Start();
			}
			_start.Set();
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThread.Join"]/*' />
		public void Join()
		{
			throwIfDisposed();
			// Blocks until the current task ends or the worker exits.
			_completed.WaitOne();
			if (_ex != null)
			{
				throw _ex;
			}
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="P:StreamThread.IsUsed"]/*' />
		/// <value><see langword="true"/> if the thread is being used; otherwise <see langword="false"/></value>
		public bool IsUsed
		{
			get
			{
				throwIfDisposed();
				// A zero-timeout poll. Unsignalled means a task is running.
				return !_completed.WaitOne(0, false);
			}
		}

		void ThreadFunc()
		{
			// Runs a task each time the wait returns 0 (_start). Any other result, from the shared
			// _terminate, ends the loop.
			while (Util.WaitAny(_start, _terminate) == 0)
			{
				// Cleared so a reused worker does not rethrow a previous task's error.
				_ex = null;
				try
				{
					_work();
				}
				catch (Exception e)
				{
					// Caught here rather than escaping the thread, then rethrown on the caller's
					// thread by Join.
					_ex = e;
				}

				// Signalled after _ex is written, so Join always sees this task's exception.
				_completed.Set();
			}
			// Keeps Join from blocking forever once the worker has exited.
			_completed.Set();
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThread.Finalize"]/*' />
		~StreamThread()
		{
			Dispose(false);
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThread.Dispose"]/*' />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void throwIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		/// <summary>
		///		Called when an instance of this class is disposed
		/// </summary>
		/// <param name="disposing">Whether it is being disposed or finalized</param>		
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				/* kill the thread if it
				still exists */		
				if (_thread != null && _terminate != null)
				{
					// _terminate is shared with the whole pool, so setting it stops every idle
					// worker, not just this one.
					_terminate.Set();
					_thread.Join();
					_thread = null;
				}

				_completed.Close();
				_start.Close();
			}

			_disposed = true;
		}
	}
	#endregion
}
