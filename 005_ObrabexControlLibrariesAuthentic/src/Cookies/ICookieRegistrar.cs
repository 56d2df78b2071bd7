/*
 * Writes a cookie string and reads the stored cookie back.
 */
namespace Obrabex.ControlLibraries.Authentication.Cookies
{
    public interface ICookieRegistrar
    {
        void Write(string cookie);

        string Read();
    }
}
