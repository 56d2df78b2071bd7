/*
 * Protocol data record: flags, state, and a data pointer with its byte count.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public struct _tagPROTOCOLDATA
    {
        public UInt32 grfFlags;
        public UInt32 dwState;
        public IntPtr pData;
        public UInt32 cbData;
    }
}
