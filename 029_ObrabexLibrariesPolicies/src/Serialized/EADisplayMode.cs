using System;

namespace Obrabex.Libraries.Policies.Serialized
{
    /// <summary>
    /// Flags: values combine bitwise, e.g. Folder | Ribbon = 3.
    /// </summary>
    [Flags]
    public enum EADisplayMode : int { 
        /// <summary>
        /// Zero means no place is allowed to show them.
        /// </summary>
        None   = 0, // No security zones/templates to be shown
        Folder = 1, // Folder browser
        Ribbon = 2, // Outlook ribbon
    };
}
