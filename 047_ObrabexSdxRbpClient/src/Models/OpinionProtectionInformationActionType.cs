/*
 * Enumerates protection information actions, with None as zero and AllToBcc as one.
 */
namespace Obrabex.Sdx.Rbp.Client.Models
{
    public enum OpinionProtectionInformationActionType
    {
        None = 0,
        AllToBcc = 1
    }
}
