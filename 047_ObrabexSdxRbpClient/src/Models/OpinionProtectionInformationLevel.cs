/*
 * Enumerates protection information levels, where Error is 2 and Warning is 3.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public enum OpinionProtectionInformationLevel
    {
        Unknown = 0,
        Information = 1,
        Error = 2,
        Warning = 3
    }
}
