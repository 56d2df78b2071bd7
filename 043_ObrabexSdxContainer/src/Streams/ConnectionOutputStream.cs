/*
 * Runs a filter chain on a worker thread that reads from the given input and writes the results
 * into this stream, so the caller consumes the processed data through Read. Failures on the worker
 * are not thrown there; Read, Write and Seek check the context and rethrow a pending error.
 * Dispose cancels and joins the worker before the base stream releases its events.
 */
using System;
using System.IO;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	/// Special type of Stream allowing for pushing output to it, processing the data with a set of IStreamFilters
	/// and stream the result to another Stream object.
	/// The operation happens within a working thread instantiated from within our constructor
	/// </summary>
	public class ConnectionOutputStream : ConnectionStream
	{
		Stream _input;
		bool _leaveOpen;
		IStreamThread _workingThread;
		StreamProcessorExecutionContext _context;

		public ConnectionOutputStream(IStreamThreadPool pool, int bufferSize, int chunkSize, Stream input, bool leaveOpen,
			ICancelTrigger cancel, params IStreamFilter[] streamFilters)
			: base(cancel, bufferSize, chunkSize)
		{
			_input = input;
			_leaveOpen = leaveOpen;
			_context = new StreamProcessorExecutionContext(pool, bufferSize, chunkSize, streamFilters);
			if (pool == null)
				_workingThread = StreamThreadPool.RunInRealThread(ProcessorThread);
			else
				_workingThread = pool.RunThread(ProcessorThread);
		}

		void ProcessorThread()
		{
			try
			{
				// This stream is the output, so writes here block whenever all chunks are full,
				// until the reader frees one or cancellation is signalled.
				_context.Process(_input, this, _cancel);
			}
			catch (System.Exception)
			{
			}
			finally
			{
				if (!_leaveOpen && _input != null)
				{
					_input.Close();
					_input = null;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (_workingThread != null)
					{
						// Cancelling first wakes a worker blocked waiting for a free chunk, so
						// Join cannot hang on a reader that stopped reading.
						if (_cancel != null)
							_cancel.Cancel();

						_workingThread.Join();
						_workingThread = null;
					}
				}
				catch (System.Exception)
				{
				}
				if (!_leaveOpen && _input != null)
				{
					_input.Close();
				}
			}

			base.Dispose (disposing);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			try
			{
				if (_context == null)
					throw new InvalidOperationException("Processing has not began yet");

				_context.ThrowIfPendingException();
				return base.Seek(offset, origin);
			}
			catch (OperationCanceledException)
			{
				// A cancellation caused by a worker failure is replaced by the stored error when
				// there is one; otherwise the cancellation is rethrown.
				_context.ThrowIfPendingException();
				throw;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				if (_context == null)
					throw new InvalidOperationException("Processing has not began yet");

				_context.ThrowIfPendingException();
				base.Write(buffer, offset, count);
			}
			catch (OperationCanceledException)
			{
				if (_context != null)
					_context.ThrowIfPendingException();
				throw;
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			try
			{
				if (_context == null)
					throw new InvalidOperationException("Processing has not began yet");

				_context.ThrowIfPendingException();
				return base.Read(buffer, offset, count);
			}
			catch (OperationCanceledException)
			{
				_context.ThrowIfPendingException();
				throw;
			}
		}
	}
}
