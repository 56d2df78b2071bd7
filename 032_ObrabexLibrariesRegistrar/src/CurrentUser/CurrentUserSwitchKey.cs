/*
 * Reads values into the given keys from the current user's Switch registry key, and opens that key
 * for writing, creating it when missing.
 */
using System;
using Microsoft.Win32;
using Obrabex.Libraries.Registrar.Modifiers;
using Optional;

namespace Obrabex.Libraries.Registrar.CurrentUser
{
    internal interface ICurrentUserSwitchKey
    {
        ICurrentUserSwitchKey RegistryValues(IObrabexKeys keys);
        Option<RegistryKey> OpenOrCreate();
    }

    /// <summary>
    /// Reads and opens (creating it when missing) HKEY_CURRENT_USER\Software\Obrabex\Switch.
    /// </summary>
    internal sealed class CurrentUserSwitchKey : ICurrentUserSwitchKey
    {
        private const string ObrabexRegistryPath = @"Software\Obrabex\Switch";

        /// <summary>
        /// A missing key leaves the keys untouched. The read-only handle is disposed after reading,
        /// and returning this lets calls be chained.
        /// </summary>
        public ICurrentUserSwitchKey RegistryValues(IObrabexKeys keys)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ObrabexRegistryPath, false))
            {
                if (key != null)
                {
                    KeyReader.RegistryValues(keys, key, @"HKEY_CURRENT_USER\" + ObrabexRegistryPath);
                }
            }

            return this;
        }

        public Option<RegistryKey> OpenOrCreate()
        {
            try
            {
                // CreateSubKey opens the key for writing, and SomeNotNull turns a null result into
                // None.
                return Registry.CurrentUser.CreateSubKey(ObrabexRegistryPath).SomeNotNull();
            }
            catch (Exception)
            {
                // Any exception, for example denied access, becomes None, so callers must handle
                // an empty option.
                return Option.None<RegistryKey>();
            }
        }
    }
}
