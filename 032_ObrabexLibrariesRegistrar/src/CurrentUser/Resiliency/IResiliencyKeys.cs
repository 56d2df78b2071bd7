/*
 * Contract for a key at Location. It can be opened read-only or writable, and the result is either
 * the RegistryKey or an Exception.
 */
using System;
using Obrabex.Libraries.Registrar.Contract;
using Microsoft.Win32;
using Optional;

namespace Obrabex.Libraries.Registrar.CurrentUser.Resiliency;

public interface IResiliencyKeys
{
    string Location { get; }
    void RegistryValues(IObrabexKeys keys);
    Option<RegistryKey, Exception> Open(bool writable);
    void DeleteSubKey(string keyName);
    void DeleteValue(string valueName);
}
