/*
 * Managed layout of the BINDINFO structure filled through IInternetBindInfo.GetBindInfo; field
 * order and marshalling attributes must match the native struct or later fields are read at wrong
 * offsets.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public struct BINDINFO
    {
        /// <summary>
        /// Set to the marshalled size of the struct so the native side knows which fields are
        /// present.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint cbSize;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string szExtraInfo;

        [MarshalAs(UnmanagedType.Struct)]
        public STGMEDIUM stgmedData;

        [MarshalAs(UnmanagedType.U4)]
        public uint grfBindInfoF;

        [MarshalAs(UnmanagedType.U4)]
        public BINDVERB dwBindVerb;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string szCustomVerb;

        [MarshalAs(UnmanagedType.U4)]
        public uint cbStgmedData;

        public uint dwOptions;
        public uint dwOptionsFlags;
        public uint dwCodePage;
        public SECURITY_ATTRIBUTES securityAttributes;
        public Guid iid;

        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnk;

        /// <summary>
        /// Reserved; kept so the layout stays the same size.
        /// </summary>
        public uint dwReserved;
    }
}
