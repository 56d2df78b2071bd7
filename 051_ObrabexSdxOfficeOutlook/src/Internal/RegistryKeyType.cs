using System;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Values follow the Win32 registry value types, so gaps such as 6 must stay unused and the
    /// numbers must stay fixed.
    /// </summary>
    internal enum RegistryKeyType
    {
        /// <summary>
        /// No value type.
        /// </summary>
        None = 0,

        /// <summary>
        /// Unicode nul terminated string.
        /// </summary>
        String = 1,

        /// <summary>
        /// Unicode nul terminated string (with environment variable references).
        /// </summary>
        ExpandedString = 2,

        /// <summary>
        /// Free form binary.
        /// </summary>
        Binary = 3,

        /// <summary>
        /// 32-bit number.
        /// </summary>
        Dword = 4,

        /// <summary>
        /// 32-bit number.
        /// </summary>
        Dword_BigEndian = 5,

        /// <summary>
        /// Multiple Unicode strings.
        /// </summary>
        MultiString = 7
    }
}
