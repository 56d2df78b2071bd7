/*
 * COM interface, derived from IUnknown and identified by its GUID, through which a protocol asks
 * for bind flags, a BINDINFO structure and bind strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("79EAC9E1-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetBindInfo
    {
        void GetBindInfo(out uint grfBINDF, [In, Out] ref BINDINFO pbindinfo);
        void GetBindString(uint ulStringType, [MarshalAs(UnmanagedType.LPWStr)] ref string ppwzStr, uint cEl, ref uint pcElFetched);
    }
}
