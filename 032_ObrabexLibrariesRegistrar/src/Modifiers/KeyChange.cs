/*
 * Writes one named value of type T into a supplied registry key as a string, DWORD or binary
 * value. Each commit catches any exception from the write and returns it as None, and on success
 * returns Some holding the value's ToString text. The key is only written here, never opened or
 * closed, so its owner must keep it open until a commit runs.
 */
namespace Obrabex.Libraries.Registrar.Modifiers
{
    using Microsoft.Win32;
    using Optional;
    using System;
    using System.Collections.Generic;

    internal sealed class KeyChange<T>
    {
        private readonly KeyValuePair<string, T> _keyValuePair;
        private readonly RegistryKey _registryKey;

        public KeyChange(string key, T value, RegistryKey regKey)
        {
            _keyValuePair = new KeyValuePair<string, T>(key, value);
            _registryKey = regKey;
        }

        public Option<string, Exception> CommitString() => Commit(RegistryValueKind.String);

        public Option<string, Exception> CommitDword()
        {
            try
            {
                // Parsing as uint and reinterpreting the bytes as Int32 keeps the same 32 bits for
                // values above int.MaxValue, so "3000000000" is stored as -1294967296. Negative or
                // non-numeric text throws and comes back as None.
                var buffer = BitConverter.GetBytes(uint.Parse(_keyValuePair.Value.ToString()));
                _registryKey.SetValue(_keyValuePair.Key, BitConverter.ToInt32(buffer, 0), RegistryValueKind.DWord);
            }
            catch (Exception e)
            {
                return Option.None<string, Exception>(e);
            }

            return Option.Some<string, Exception>(_keyValuePair.Value.ToString());
        }

        public Option<string, Exception> CommitBinary() => Commit(RegistryValueKind.Binary);

        private Option<string, Exception> Commit(RegistryValueKind valueKind)
        {
            try
            {
                // The value is passed as an object. If it doesn't fit the kind, such as a value
                // that isn't a byte array for Binary, SetValue throws and the exception is
                // returned as None.
                _registryKey.SetValue(_keyValuePair.Key, _keyValuePair.Value, valueKind);
            }
            catch (Exception e)
            {
                return Option.None<string, Exception>(e);
            }

            return Option.Some<string, Exception>(_keyValuePair.Value.ToString());
        }
    }
}
