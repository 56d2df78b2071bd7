/*
 * Maps the registry root hive names to their predefined handle values as 32-bit unsigned numbers.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal enum Key : uint
    {
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_USERS = 0x80000003
    }
}
