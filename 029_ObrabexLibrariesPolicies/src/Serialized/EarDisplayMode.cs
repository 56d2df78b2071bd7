/*
 * Flags for where the email archive appears; Folder and Ribbon combine to 3.
 */
namespace Obrabex.Libraries.Policies.Serialized
{
    using System;

    [Flags]
    public enum EarDisplayMode
    {
        None = 0,
        Folder = 1,
        Ribbon = 2
    }
}
