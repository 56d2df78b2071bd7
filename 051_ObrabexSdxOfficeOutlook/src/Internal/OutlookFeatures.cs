/*
 * Reports whether the running Outlook's major version is 15 or later, and whether the process is
 * 64-bit.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    static class OutlookFeatures
    {
        public static bool SupportsInlineRepsonse() {
            return Utilities.GetOutlookVersion().Major >= 15;
        }

        public static bool Is64Bit()
        {            
            return IntPtr.Size == 8;
        }
    }
}
