/*
 * Exposes only the text property of an HTML script element, read and written as a BSTR through
 * DispId 1006, so that script code can be placed on an element.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [
        ComImport,
        Guid("3050F28B-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface IHTMLScriptElement
    {
        [DispId(1006)]
        string text
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
