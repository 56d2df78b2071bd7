using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	/// Helper class, which chains several stream filters together
	/// </summary>
	public class StreamProcessor
	{
		readonly List<IStreamFilter> _filters = new List<IStreamFilter>();
		private int _bufferSize = 4096;
		private int _chunkSize = 1024;

		public StreamProcessor()
		{
		}

		/// <summary>
		/// Adds a filter to the list of filters used to process data
		/// Filters must be added in the order they're to be executed.
		/// First to work is also to be added first.
		/// </summary>
		/// <param name="streamFilter">Filter to add to the filter list</param>
		public void Add(IStreamFilter streamFilter)
		{
			_filters.Add(streamFilter);
		}

		public int BufferSize
		{
			get
			{
				return _bufferSize;
			}
			set
			{
				_bufferSize = value;
			}
		}

		public int ChunkSize
		{
			get
			{
				return _chunkSize;
			}
			set
			{
				_chunkSize = value;
			}
		}

		/// <summary>
		/// The cancel event exists only for this call, so nothing outside can trigger it.
		/// </summary>
		public void Process(IStreamThreadPool pool, Stream input, Stream output)
		{
			using (ManualResetEvent cancelEvent = new ManualResetEvent(false))
			{
				ICancelTrigger cancellab = new SimpleCancelTrigger(cancelEvent);
				Process(pool, input, output, cancellab);
			}
		}

		public void Process(IStreamThreadPool pool, Stream input, Stream output, ICancelTrigger cancel)
		{
			var fs = _filters;
			// With no filters, data is copied unchanged, using BufferSize as the copy buffer.
			if (fs == null || fs.Count == 0)
			{
				fs = new List<IStreamFilter>();
				fs.Add(new CopyStreamFilter(_bufferSize));
			}
			// Sizes are read at this call, so later changes to BufferSize or ChunkSize affect only
			// later calls.
			var c = new StreamProcessorExecutionContext(pool, _bufferSize, _chunkSize, fs.ToArray());
			c.Process(input, output, cancel);
		}
	}
}
