/*
 * Bit flags combined with |; None is zero and each other option is one bit.
 */
using System;

namespace Obrabex.Libraries.Packages.HtmlSanitizer
{
    [Flags]
    public enum HtmlSanitizerOptions
    {
        None = 0,
        ScopedStyles = 1,
        TargetTop = 2,
        WordBreak = 4,
        RemoveRemoteImages = 8
    }
}
