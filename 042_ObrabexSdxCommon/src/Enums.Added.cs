/*
 * Enums for registry access: predefined root keys, value types and WOW64 view flags. Further enums
 * give package task, progress and status codes. AdditionalRestrictions holds extra restrictions as
 * plain strings.
 */
using System;

namespace Obrabex.Sdx.Common
{
    public enum Key : uint
    {
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_USERS = 0x80000003
    }

    public enum RegistryKeyType
    {
        None = 0,
        String = 1,
        ExpandedString = 2,
        Binary = 3,
        Dword = 4,
        Dword_BigEndian = 5,
        MultiString = 7
    }

    /// <summary>
    /// As a Flags enum the two view values combine bitwise, and DEFAULT, at zero, means neither is
    /// set.
    /// </summary>
    [Flags]
    public enum RegistryWow64Option
    {
        DEFAULT = 0,
        KEY_WOW64_32KEY = 0x0200,
        KEY_WOW64_64KEY = 0x0100
    }

    public enum PackageTaskState
    {
        Waiting,
        Running
    }

    public enum PackageProgressType
    {
        Upload
    }

    public enum StatusCode
    {
        Unknown,
        Upload,
        Registration,
        Complete,
        Removed
    }

    /// <summary>
    /// The sub code refines a StatusCode, for example Upload with Failed.
    /// </summary>
    public enum StatusSubCode
    {
        None,
        Pending,
        Processing,
        Failed,
        Cancelled
    }

    /// <summary>Extra restrictions as text: "Id=Value", a leading '!' marks a mandatory one.</summary>
    public class AdditionalRestrictions
    {
        public string[] Restrictions { get; set; }
    }
}
