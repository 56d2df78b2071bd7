using System;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream thread interface
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:IStreamThread"]/*' />
	public interface IStreamThread
	{
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:IStreamThread.Join"]/*' />
		/// <exception cref="Exception">An error occurred while processing the stream task</exception>
		/// <exception cref="ObjectDisposedException">The instance is disposed</exception>
		void Join();
	}	
	#endregion
}
