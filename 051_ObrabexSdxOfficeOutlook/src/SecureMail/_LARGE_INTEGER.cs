/*
 * Signed 64-bit value shaped like the native LARGE_INTEGER QuadPart.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public struct _LARGE_INTEGER
    {
        public Int64 QuadPart;
    }
}
