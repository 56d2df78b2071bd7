using System;
using System.Threading;
using System.Security;
using System.Security.Permissions;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream Thread Pool
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:StreamThreadPool"]/*' />
	public class StreamThreadPool : IDisposable, IStreamThreadPool
	{
		#region Private Data
		StreamThread [] _pool;
		ManualResetEvent _terminate;
		bool _disposed = false;	// set on disposal
		#endregion

		#region Pool
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThreadPool.StreamThreadPool(int)"]/*' />
		/// <param name="poolSize">Maximum number of concurrent stream tasks to allow</param>
		public StreamThreadPool(int poolSize) 
		{			
			// With poolSize of zero or less, no workers and no terminate event are created.
			if (poolSize > 0)
			{
				_terminate = new ManualResetEvent(false);
				_pool = new StreamThread[poolSize];
				for(int i = 0; i < poolSize; ++i)
				{
					// All workers share one terminate event, so Dispose can stop them with a
					// single Set.
					_pool[i] = new StreamThread(_terminate);
				}
			}
		}
		#endregion

		#region Methods		
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThreadPool.RunThread(ThreadStart)"]/*' />
		public IStreamThread RunThread(ThreadStart ps)
		{			
			throwIfDisposed();

			// find a stream thread from the pool...
			if (_pool != null)
			lock(_pool)
			{
				foreach (StreamThread st in _pool)
				{
					if (!st.IsUsed)
					{
						st.Start(ps);
						return st;
					}
				}
			}

			// ...otherwise create a real thread
			return RunInRealThread(ps);			
		}

		/// <summary>
		///		Runs a stream processor method in a real thread
		/// </summary>
		/// <param name="ps">The method to execute</param>
		/// <returns>An <see cref="IStreamThread"/> instance</returns>
		public static IStreamThread RunInRealThread(ThreadStart ps)
		{
			Thread thread = new Thread(ps);
			// A background thread does not keep the process alive.
			thread.IsBackground = true;
			thread.Start();
			return new ThreadAdapter(thread);
		}
		#endregion

		#region IDisposable
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThreadPool.Finalize"]/*' />
		~StreamThreadPool()        
		{
			Dispose(false);
		}

		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:StreamThreadPool.Dispose"]/*' />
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
		///		Disposes of unmanaged resources
		/// </summary>
		/// <param name="disposing">Whether we are disposing or cleaning up</param>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}
			
			if (disposing)
			{
				/* dispose pool */
				if (_pool != null)
				{					
					// Set before joining, so idle workers leave their wait while busy ones finish
					// their current task.
					_terminate.Set();

					foreach(StreamThread st in _pool)
					{
						try
						{
							st.Join();
						}
						catch (Exception)
						{
							// A task's exception is its caller's, rethrown by its own Join; it
							// does not stop the pool from disposing the other workers.
						}
						st.Dispose();
					}
					_pool = null;
					// Closed only after every worker has been joined, since workers wait on it.
					_terminate.Close();
				}
			}

			_disposed = true;
		}
		#endregion
	}
	#endregion
}
