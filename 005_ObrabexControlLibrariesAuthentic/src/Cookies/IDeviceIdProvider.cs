/*
 * Supplies a device identifier string: GetDeviceId returns one, and Create makes one.
 */
namespace Obrabex.ControlLibraries.Authentication.Cookies
{
	public interface IDeviceIdProvider
	{
		string GetDeviceId();

		string Create();
	}
}
