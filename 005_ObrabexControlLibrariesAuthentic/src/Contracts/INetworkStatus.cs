/*
 * Reports whether the client is offline and lets callers switch between online and offline modes.
 */
namespace Obrabex.ControlLibraries.Authentication.Contracts
{
	public interface INetworkStatus
	{
		bool IsOffline { get; }

		void WorkOnline();

		void WorkOffline();
	}
}
