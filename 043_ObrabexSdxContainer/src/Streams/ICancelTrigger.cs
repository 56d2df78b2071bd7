using System.Threading;

namespace Obrabex.Sdx.Container.Streams
{
	/// <summary>
	///		The cancel interface
	/// </summary>
	public interface ICancelTrigger
	{
		/// <summary>
		///		An event which is signalled when cancelling begins
		/// </summary>
		ManualResetEvent Event {get;}
		
		/// <summary>
		///		Throws an exception if cancel was requested
		/// </summary>
		void ThrowIfCancelled();

		/// <summary>
		///		Sets the cancel event
		/// </summary>
		void Cancel();
	}
}
