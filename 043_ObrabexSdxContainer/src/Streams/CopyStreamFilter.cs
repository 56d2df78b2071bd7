using System.IO;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	/// Simple stream filter, which just copies input stream to output stream
	/// </summary>
	public class CopyStreamFilter : IStreamFilter
	{
		private readonly int _bufferSize;

		public CopyStreamFilter() : this(16384)
		{
		}

		public CopyStreamFilter(int bufferSize)
		{
			_bufferSize = bufferSize;
		}

		/// <summary>
		/// Cancellation is checked only after a read returns data, so it does not interrupt a
		/// blocking read.
		/// </summary>
		public void Process(Stream input, Stream output, ICancelTrigger cancel)
		{
			byte[] buf = new byte[_bufferSize];
			int n;
			while ((n = input.Read(buf, 0, buf.Length)) > 0)
			{
				if (cancel != null)
					cancel.ThrowIfCancelled();

				output.Write(buf, 0, n);
			}
		}
	}
}
