using System;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream Processor
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:IStreamFilter"]/*' />
	public interface IStreamFilter
	{
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:IStreamFilter.Process(Stream, Stream, ICancelTrigger)"]/*' />
		/// <param name="input">The stream to read data from</param>
		/// <param name="output">The stream to write data to</param>
		/// <param name="cancel">The cancel trigger</param>
		/// <exception cref="ArgumentNullException"><c>input</c> or <c>output</c> is null</exception>
		/// <exception cref="OperationCanceledException">The operation was cancelled</exception>
		/// <exception cref="IOException">An error occurred in either streams</exception>
		void Process(Stream input, Stream output, ICancelTrigger cancel);		
	}
	#endregion
}
