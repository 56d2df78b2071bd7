using System;
using System.IO;

namespace Obrabex.Sdx.Container.Streams
{
	#region Data Sinks
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:DataSink"]/*' />
	public class NullStream : Stream
	{
		/// <summary>NO-OP</summary>
		public override void Flush() 
		{
		}
	
		/// <summary>Throws NotSupportedException</summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			// Seeking is unsupported, matching CanSeek returning false.
			throw new NotSupportedException();
		}
	
		/// <summary>Throws NotSupportedException</summary>
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	
		/// <summary>Always returns 0, indicating end of stream</summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			// you can only read to the end of the stream
			return 0;
		}
	
		/// <summary>No-op</summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
		}
	
		/// <summary>Always returns True</summary>
		public override bool CanRead
		{
			// Readable and writable, so it can serve as an empty input or a discarding output.
			get { return true; }
		}
	
		/// <summary>Always returns False</summary>
		public override bool CanSeek
		{
			get { return false; }
		}
	
		/// <summary>Always returns True</summary>
		public override bool CanWrite
		{
			get { return true; }
		}
	
		/// <summary>Always returns 0</summary>
		public override long Length
		{
			get { return 0; }
		}
	
		/// <summary>Returns/sets 0: NO-OP</summary>
		public override long Position
		{
			// Position is always 0 and the setter ignores its value, so every read sees end of
			// stream.
			get { return 0; }
			set { }
		}	
	}
	#endregion
}
