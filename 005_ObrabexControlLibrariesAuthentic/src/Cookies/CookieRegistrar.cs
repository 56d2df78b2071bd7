/*
 * Reads and writes the device cookie through the CurrentUserSwitch of the injected IEsiRegistry,
 * fetching that switch again on each call; RegisterDeviceCookie picks this store for the
 * "registry" setting.
 */
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.ControlLibraries.Authentication.Cookies
{
    internal sealed class CookieRegistrar : ICookieRegistrar
    {
        private readonly IEsiRegistry _esiRegistry;

        public CookieRegistrar(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
        }

        public void Write(string cookie)
        {
            _esiRegistry.CurrentUserSwitch().WriteDeviceCookie(cookie);
        }

        public string Read()
        {
            return _esiRegistry.CurrentUserSwitch().DeviceCookie;
        }
    }
}
