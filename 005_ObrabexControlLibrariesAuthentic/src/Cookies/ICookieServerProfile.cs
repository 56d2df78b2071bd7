/*
 * Contract with a single Configure call that takes one string value.
 */
namespace Obrabex.ControlLibraries.Authentication.Cookies
{
	public interface ICookieServerProfile
	{
		void Configure(string value);
	}
}
