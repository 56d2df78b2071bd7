/*
 * Kinds of directory record: a person, a group or a device.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public enum RbpDirectoryRecordType
    {
        Person,
        Group,
        Device
    }
}
