/*
 * Copies every value of an open registry key into a key collection as named entries tagged with a
 * location. RegistryValues enumerates the value names and hands each one, with its kind, to
 * AddRegistryValue. That method turns the data into text, or into a string array for multi-string
 * values, according to the kind.
 */
using Obrabex.Libraries.Registrar.Contract;
using Microsoft.Win32;
using System.Text;

namespace Obrabex.Libraries.Registrar.Modifiers
{
    internal static class KeyReader
    {
        internal static void RegistryValues(IObrabexKeys keys, RegistryKey key, string location)
        {
            var valueNames = key.GetValueNames();
            foreach (var valueName in valueNames)
            {
                var valueType = key.GetValueKind(valueName);
                AddRegistryValue(keys, key, valueType, valueName, location);
            }
        }

        private static void AddRegistryValue(IObrabexKeys keys, RegistryKey key, RegistryValueKind valueType, string valueName, string location)
        {
            if (valueType == RegistryValueKind.DWord)
            {
                // A DWORD is stored as decimal text, so 1 becomes "1"; if the read gives no int, 0
                // is stored instead.
                var value = (key.GetValue(valueName) as int?) ?? 0;
                keys.SwitchKeys.Add(new ObrabexRegistryKey(valueName, value.ToString(), location));

                return;
            }
            
            if(valueType == RegistryValueKind.Binary)
            {
                if (key.GetValue(valueName) is byte[] value)
                {
                    // The bytes are decoded as UTF-16 little-endian, so an odd trailing byte
                    // becomes a replacement character; a binary value that reads as no byte array
                    // adds nothing.
                    keys.SwitchKeys.Add(new ObrabexRegistryKey(valueName, Encoding.Unicode.GetString(value), location));


                    return;
                }
            }
            else if (valueType == RegistryValueKind.MultiString)
            {
                if (key.GetValue(valueName) is string[] value)
                {
                    // The array goes to a separate constructor overload; a multi-string value that
                    // reads as no array adds nothing.
                    keys.SwitchKeys.Add(new ObrabexRegistryKey(valueName, value, location));

                    return;
                }
            }
            else
            {
                // Every other kind, including String and QWord, is read with as string, so a value
                // that is not a string is stored as null.
                keys.SwitchKeys.Add(new ObrabexRegistryKey(valueName, key.GetValue(valueName) as string, location));
            }
        }
    }
}
