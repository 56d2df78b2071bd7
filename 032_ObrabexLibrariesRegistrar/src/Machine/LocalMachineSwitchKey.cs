/*
 * Reads and opens the product's switch settings under HKEY_LOCAL_MACHINE. RegistryValues loads
 * both the Wow6432Node path and the native path into the same key collection. RegistryDomainValues
 * and RegistryFeatureValues read the Domains and Features subkeys under the path chosen by process
 * bitness. Every read goes through FetchLocalMachineSwitchKey, which passes the opened key and a
 * location label to KeyReader and then disposes it. The read methods return this, so calls can be
 * chained. Open and CreateSubKey do not read anything: they go through the injected registry
 * service for writable access.
 */
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Models;
using Obrabex.Libraries.Registrar.Modifiers;
using Microsoft.Win32;
using Optional;
using System;
using System.Security.Principal;

namespace Obrabex.Libraries.Registrar.Machine
{
    internal sealed class LocalMachineSwitchKey : ILocalMachineSwitchKey
    {
        private readonly IRegistryInteractionsService _registryInteractions;
        /// <summary>
        /// Set only by RegistryFeatureValues: it is true when the Features key exists, even if that
        /// key holds no values.
        /// </summary>
        public bool FeatureExists { get; private set; }

        /// <summary>
        /// Built on each access from the process bitness, so a 64-bit process reports the
        /// Wow6432Node path.
        /// </summary>
        public string Location => @"HKEY_LOCAL_MACHINE\" + ReadBitwiseRegistry();
        private static string Wow6432ObrabexRegistryPath => @"Software\Wow6432Node\Obrabex\Switch";

        private static string ObrabexRegistryPath => @"Software\Obrabex\Switch";

        internal LocalMachineSwitchKey(IRegistryInteractionsService registryInteractions)
        {
            _registryInteractions = registryInteractions;
        }

        private static string ReadBitwiseRegistry()
        {
            // Checks whether the product is 32-bit, if so returns the Obrabex registry key in the
            // Software key, else it will return the Obrabex registry key in the Wow6432Node key.
            return IntPtr.Size == 4 ? ObrabexRegistryPath : Wow6432ObrabexRegistryPath;
        }

        public ILocalMachineSwitchKey RegistryValues(IObrabexKeys keys)
        {
            // Both paths are always read, Wow6432Node first, so their entries enter the collection
            // in that order, each labelled with its own location.
            ReadWow6432ObrabexLocalMachineKeys(keys);
            ReadObrabexLocalMachineKeys(keys);

            return this;
        }

        private void ReadObrabexLocalMachineKeys(IObrabexKeys keys)
        {
            var regkey = Registry.LocalMachine.OpenSubKey(ObrabexRegistryPath, false);
            FetchLocalMachineSwitchKey(keys, regkey, @"HKEY_LOCAL_MACHINE\" + ObrabexRegistryPath);
        }

        private void ReadWow6432ObrabexLocalMachineKeys(IObrabexKeys keys)
        {
            var regkey = Registry.LocalMachine.OpenSubKey(Wow6432ObrabexRegistryPath, false);
            FetchLocalMachineSwitchKey(keys, regkey, @"HKEY_LOCAL_MACHINE\" + Wow6432ObrabexRegistryPath);
        }

        public ILocalMachineSwitchKey RegistryDomainValues(IObrabexKeys keys)
        {
            // Uses the bitness-chosen path, so only one of the two trees is searched for domains.
            RegistryKey domainsKey = Registry.LocalMachine.OpenSubKey($@"{ReadBitwiseRegistry()}\Domains", false);
            if (domainsKey == null || domainsKey.SubKeyCount == 0)
            {
                return this;
            }

            foreach (var subkey in domainsKey.GetSubKeyNames())
            {
                // Every domain subkey is labelled with the Domains path itself, not with the
                // subkey's own name.
                FetchLocalMachineSwitchKey(keys, domainsKey.OpenSubKey(subkey),
                    @"HKEY_LOCAL_MACHINE\" + ReadBitwiseRegistry() + @"\Domains");
            }

            return this;
        }

        public ILocalMachineSwitchKey RegistryFeatureValues(IObrabexKeys keys)
        {
            RegistryKey featuresKey = Registry.LocalMachine.OpenSubKey($@"{ReadBitwiseRegistry()}\Features", false);
            FeatureExists = featuresKey != null;

            return FetchLocalMachineSwitchKey(keys, featuresKey,
                @"HKEY_LOCAL_MACHINE\" + ReadBitwiseRegistry() + @"\Features");
        }

        private ILocalMachineSwitchKey FetchLocalMachineSwitchKey(IObrabexKeys keys, RegistryKey key, string location)
        {
            // A missing key or collection is not an error; the method returns without reading.
            if (keys == null || key == null)
            {
                return this;
            }

            KeyReader.RegistryValues(keys, key, location);
            // Disposed only after KeyReader has finished with it, so callers must not reuse a key
            // passed in here.
            key.Dispose();
            
            return this;
        }

        public Option<RegistryKey, Exception> Open()
        {
            // Always opens the non-Wow6432Node path for writing, whatever the process bitness, and
            // reports failure as an exception inside the Option instead of throwing.
            return _registryInteractions.OpenLocalMachineSubKey(@"Software\Obrabex\Switch", true);
        }

        public Option<RegistryKey, Exception> CreateSubKey(RegistryKey key, string keyName)
        {
            return _registryInteractions.CreateSubKey(key, keyName);
        }
    }
}
