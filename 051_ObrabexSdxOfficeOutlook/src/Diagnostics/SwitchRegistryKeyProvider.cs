/*
 * Reports registry keys for diagnostics, listing local-machine keys first and current-user keys
 * after, each marked expected or unexpected. An empty value or location is replaced with
 * placeholder text, and the location text names the hive the key was missing from.
 */
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Models;
using Models = Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class SwitchRegistryKeyProvider : ISwitchRegistryKeyProvider
    {
        private readonly IEsiRegistry _esiRegistry;

        private const string Missing = "Missing";
        private const string MissingLocationCurrentUser = "Missing From HKEY_CURRENT_USER";
        private const string MissingLocationLocalMachine = "Missing From HKEY_LOCAL_MACHINE";

        public SwitchRegistryKeyProvider(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
            // Local machine settings are refreshed only here, once per provider, not on each Get
            // call.
            _esiRegistry.RefreshLocalMachineSettings();
        }

        public IEnumerable<Models.SwitchRegistryKeyData> GetExpectedKeys()
        {
            // ToArray runs the lazy query now, so the registry is read during this call rather
            // than when the result is enumerated.
            return GetKeys(_esiRegistry.LocalMachineSwitch().ExpectedKeys(), _esiRegistry.CurrentUserSwitch().ExpectedKeys(), true)
                .ToArray();
        }

        public IEnumerable<Models.SwitchRegistryKeyData> GetUnexpectedKeys()
        {
            return GetKeys(_esiRegistry.LocalMachineSwitch().UnexpectedKeys(), _esiRegistry.CurrentUserSwitch().UnexpectedKeys(), false)
                .ToArray();
        }

        private IEnumerable<Models.SwitchRegistryKeyData> GetKeys(IEnumerable<KeyProperties> localMachineKeyProperties, IEnumerable<KeyProperties> currentUserKeyProperties, bool expected)
        {
            return
                localMachineKeyProperties.Select(x => ConvertToRegistryKeyData(x, MissingLocationLocalMachine, expected))
                .Concat(currentUserKeyProperties.Select(y => ConvertToRegistryKeyData(y, MissingLocationCurrentUser, expected)));
        }

        /// <summary>
        /// For example, a current-user key with an empty Value and an empty Location becomes value
        /// "Missing" and location "Missing From HKEY_CURRENT_USER"; its Name passes through
        /// unchanged.
        /// </summary>
        private Models.SwitchRegistryKeyData ConvertToRegistryKeyData(KeyProperties key, string missingLocation, bool expected)
        {
            return new Models.SwitchRegistryKeyData(
                key.Name,
                string.IsNullOrEmpty(key.Value) ? Missing : key.Value,
                string.IsNullOrEmpty(key.Location) ? missingLocation : key.Location,
                expected);
        }
    }
}
