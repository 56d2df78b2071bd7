/*
 * Enumerates recipient actions None, Delete and Replace, numbered 0 to 2 by default.
 */
using System.Reflection;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    [Obfuscation(Exclude = true)]
    public enum OpinionRecipientActionType
    {
        None,

        Delete,

        Replace
    }
}
