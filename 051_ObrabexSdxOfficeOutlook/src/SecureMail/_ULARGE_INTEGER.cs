/*
 * Unsigned 64-bit counterpart of the large integer struct.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public struct _ULARGE_INTEGER
    {
        public UInt64 QuadPart;
    }
}
