/*
 * Stores cookie data as a single string and reads it back.
 */
namespace Obrabex.ControlLibraries.Authentication.Cookies
{
	public interface ICookieFileWriter
	{
		void Write(string data);

		string Read();
	}
}
