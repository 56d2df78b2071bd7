/*
 * Supplies the device id setting read from the LocalMachineSwitch of IEsiRegistry, and creates
 * fresh cookie values as new GUID strings.
 */
using Obrabex.Libraries.Registrar.Contract;
using System;

namespace Obrabex.ControlLibraries.Authentication.Cookies
{
    internal sealed class DeviceIdProvider : IDeviceIdProvider
    {
        private readonly IEsiRegistry _esiRegistry;

        public DeviceIdProvider(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
        }

        public string GetDeviceId()
        {
            return _esiRegistry.LocalMachineSwitch().DeviceId;
        }

        public string Create()
        {
            // The default GUID format gives 36 characters: hex digits in hyphen-separated groups.
            return Guid.NewGuid().ToString();
        }
    }
}
