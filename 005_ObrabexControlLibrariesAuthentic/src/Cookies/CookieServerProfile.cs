/*
 * Hands a cookie value to the static AuthServerProfile.Cookie, so the most recent Configure call
 * wins.
 */
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.ControlLibraries.Authentication.Cookies
{
    internal sealed class CookieServerProfile : ICookieServerProfile
    {
        public void Configure(string value)
        {
            AuthServerProfile.Cookie = value;
        }
    }
}
