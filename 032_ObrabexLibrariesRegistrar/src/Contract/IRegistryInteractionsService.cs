/*
 * Declares opening and creating registry keys, returning either the key or the exception as an
 * Option instead of throwing.
 */
using System;
using Microsoft.Win32;
using Optional;

namespace Obrabex.Libraries.Registrar.Contract
{
    internal interface IRegistryInteractionsService
    {
        Option<RegistryKey, Exception> OpenLocalMachineSubKey(string name, bool writable);
        Option<RegistryKey, Exception> CreateSubKey(RegistryKey key, string keyName);
    }
}
