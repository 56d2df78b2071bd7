/*
 * Exposes only the cssText property of a style sheet, read and written as a BSTR through DispId
 * 1014, so that the CSS of the sheet can be assigned as one string.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [
        ComImport,
        Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface IHTMLStyleSheet
    {
        [DispId(1014)]
        string cssText
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1014)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1014)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
