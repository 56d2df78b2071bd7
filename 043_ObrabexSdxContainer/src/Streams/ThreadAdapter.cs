using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	/// Adapter for dummy .NET threads that run without threadpool
	/// </summary>
	class ThreadAdapter : IStreamThread
	{
		Thread _t;

		public ThreadAdapter(Thread t)
		{
			_t = t;
		}

#region IStreamThread members
		/// <summary>
		/// Blocks until the wrapped thread ends, with no timeout.
		/// </summary>
		public void Join()
		{
			_t.Join();
		}
#endregion		
	}
}
