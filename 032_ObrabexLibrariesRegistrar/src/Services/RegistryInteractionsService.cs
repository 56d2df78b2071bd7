/*
 * Wraps two registry calls so that every failure comes back as the None case of an Option carrying
 * the exception instead of being thrown. A RegistryKey returned in Some belongs to the caller to
 * dispose.
 */
using System;
using Microsoft.Win32;
using Obrabex.Libraries.Registrar.Contract;
using Optional;

namespace Obrabex.Libraries.Registrar.Services
{
    /// <summary>
    /// Registry calls that return their failure (missing key, access denied) instead of throwing.
    /// </summary>
    internal sealed class RegistryInteractionsService : IRegistryInteractionsService
    {
        public Option<RegistryKey, Exception> OpenLocalMachineSubKey(string name, bool writable)
        {
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(name, writable);
                // OpenSubKey returns null rather than throwing when the key is missing, so that
                // case becomes its own None with a message naming the full path.
                return key == null
                    ? Option.None<RegistryKey, Exception>(new InvalidOperationException($@"HKEY_LOCAL_MACHINE\{name} does not exist."))
                    : Option.Some<RegistryKey, Exception>(key);
            }
            catch (Exception e)
            {
                return Option.None<RegistryKey, Exception>(e);
            }
        }

        public Option<RegistryKey, Exception> CreateSubKey(RegistryKey key, string keyName)
        {
            try
            {
                // A null key or a refused create lands in the catch below as None.
                return Option.Some<RegistryKey, Exception>(key.CreateSubKey(keyName));
            }
            catch (Exception e)
            {
                return Option.None<RegistryKey, Exception>(e);
            }
        }
    }
}
