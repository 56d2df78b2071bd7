/*
 * Flags choosing the default, 32-bit or 64-bit registry view when opening a key.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    [Flags]
    internal enum RegistryWow64Option
    {
        DEFAULT = 0,
        KEY_WOW64_32KEY = 0x0200,
        KEY_WOW64_64KEY = 0x0100
    }
}
