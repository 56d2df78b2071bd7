using System;
using System.IO;
using System.Threading;
using System.Reflection;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream Processing Execution Context
	/* Builds a chain of stream filters, which reads from 
	an input stream and writes to an output stream.
	All the streams are asynchronous, linked by a thread pool */
	internal class StreamProcessorExecutionContext
	{
		#region Processing
		IStreamFilter [] _streamFilters;
		int _totalSize, _chunkSize;
		Exception _exception;
		readonly object _lockException = new object();
		IStreamThreadPool _pool = null;

		public StreamProcessorExecutionContext(IStreamThreadPool pool, int totalSize, int chunkSize, IStreamFilter[] streamFilters)
		{
			if (streamFilters == null)
			{
				throw new ArgumentNullException("streamFilters");
			}
			// Every entry gets its own thread, so an empty array or a null entry is rejected.
			if (streamFilters.Length == 0 || Array.IndexOf(streamFilters, null) >= 0)
			{
				throw new ArgumentException("streamFilters");
			}

			_pool = pool;
			_streamFilters = streamFilters;
			_totalSize = totalSize;
			_chunkSize = chunkSize;
		}

		#region Parameter for stream processor thread
		/// <summary>
		/// Holds one filter's wiring. Execute runs on a worker thread.
		/// </summary>
		private class FilterParam
		{
			private readonly StreamProcessorExecutionContext _processor;
			private readonly IStreamFilter _streamFilter;
			private readonly Stream _input;
			private readonly Stream _output;
			private readonly ManualResetEvent _completed;
			private readonly ICancelTrigger _cancel;

			public FilterParam(StreamProcessorExecutionContext processor, IStreamFilter streamFilter, Stream input, Stream output, ManualResetEvent completed, ICancelTrigger cancel)
			{
				_processor = processor;
				_streamFilter = streamFilter;
				_input = input;
				_output = output;
				_completed = completed;
				_cancel = cancel;
			}

			public void Execute()
			{
				try
				{
					// Filter i reads connectors[i-1] and writes connectors[i]. The first filter
					// reads the caller's input, and the last writes the caller's output. For three
					// filters: input→c0→c1→output.
					_streamFilter.Process(_input, _output, _cancel);

					/* signal EOF to the next filter */
					if (_output != null && _output is ConnectionStream)
					{
						((ConnectionStream)_output).SetEndOfStream();
					}

					/* signal completed if it is the last filter */
					if (_completed != null)
					{
						// Only the last filter has an event, and setting it releases the wait in
						// Process.
						_completed.Set();
					}
				}
				catch (Exception e)
				{
					// Recorded before cancelling, and not rethrown, so the error reaches the
					// caller only through ThrowIfPendingException.
					_processor.SetException(e);
					/* notify other filters that we cancelled */
					if (_cancel != null)
					{
						_cancel.Cancel();
					}
				}
			}
		}
		#endregion

		/* process the stream */
		public void Process(Stream input, Stream output, ICancelTrigger cancelTrigger)
		{
			// create an event the last thread will signal on completion
			ManualResetEvent completed = new ManualResetEvent(false);

			/* we need to create a set of connection streams, which link the user filters together.
			One of these filters will read the input stream, and one will write to the output stream. */
			ConnectionStream [] connectors = new ConnectionStream[_streamFilters.Length];
			IStreamThread [] threads;

			try
			{
				threads = new IStreamThread[_streamFilters.Length];

				for(int i=0;i<_streamFilters.Length;++i)
				{
					// create a connector for this filter
					connectors[i] = new ConnectionStream(cancelTrigger, _totalSize, _chunkSize);

					// create param object
					FilterParam fp = new FilterParam(
						this,
						_streamFilters[i],
						(i==0)?input:connectors[i-1],
						(i==(_streamFilters.Length-1))?output:connectors[i],
						(i==(_streamFilters.Length-1))?completed:null,
						cancelTrigger
						); 
					// run the thread in the pool
					threads[i] = _pool == null ? StreamThreadPool.RunInRealThread(new ThreadStart(fp.Execute)) : _pool.RunThread(new ThreadStart(fp.Execute));
				}

				// wait for completion or cancel
				Util.WaitAny(cancelTrigger.Event, completed);
				// Cancelling after normal completion as well stops earlier filters that may still
				// be running.
				cancelTrigger.Cancel();

				// wait for all threads to terminate
				foreach(IStreamThread st in threads)
				{
					// Every thread is joined before the connectors are closed in finally.
					st.Join();
				}

				// throw any pending exceptions
				ThrowIfPendingException();
			}
			finally
			{
				// Runs even if starting a thread failed. The null check covers connectors never
				// created.
				completed.Close();
				// cleanup connectors
				for(int i=0;i<connectors.Length;++i)
				{
					if (connectors[i] != null)
					{
						connectors[i].Close();
					}
				}
			}
		}

		#endregion

		#region Exception Handling

		/* set exception thread-safe */
		void SetException(Exception e)
		{
			lock(_lockException)
			{
				// The first error wins. Later ones, such as failures caused by the cancel it
				// triggered, are dropped.
				if (_exception == null)
				{
					_exception = e;
				}
			}
		}

		/* re-throws any pending exceptions */
		public void ThrowIfPendingException()
		{
			// Read without the lock, which is safe only because Process calls it after all threads
			// are joined.
			if (_exception != null)
			{
				PreserveStackTrace(_exception);
				throw _exception;
			}
		}
		#endregion

		#region Stack trace preserver
		static void PreserveStackTrace(Exception exception)
		{
			// Reflection on a non-public method. If it is absent, the rethrow replaces the filter
			// thread's stack trace.
			MethodInfo preserveStackTrace = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
			if (preserveStackTrace != null)
			{
				preserveStackTrace.Invoke(exception, null);
			}
		}
		#endregion

	}
	#endregion
}
