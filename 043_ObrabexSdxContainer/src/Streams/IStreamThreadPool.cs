using System;
using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	#region Stream thread pool interface
	/// <include file='ContainerDocumentation.xml' path='container/member[@name="T:IStreamThreadPool"]/*' />
	public interface IStreamThreadPool
	{
		/// <include file='ContainerDocumentation.xml' path='container/member[@name="M:IStreamThreadPool.RunThread(ThreadStart)"]/*' />
		/// <param name="ps">The stream processor to add to the thread pool</param>
		/// <returns>The <see cref="IStreamThread"/> the stream task was added to</returns>
		/// <exception cref="ObjectDisposedException">The instance is disposed</exception>
		IStreamThread RunThread(ThreadStart ps);
	}
	#endregion
}
