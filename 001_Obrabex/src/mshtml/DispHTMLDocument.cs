/*
 * Declares the few members of the HTML document COM object that the viewer calls, reached through
 * IDispatch by the DispId on each method. TypeIdentifier marks the interface for type equivalence
 * with the same interface declared elsewhere, matched by its Guid. Strings are passed as BSTRs,
 * and COM interfaces come back.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [
        ComImport,
        InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
        Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface DispHTMLDocument
    {
        [DispId(1067)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        IHTMLElement createElement([In, MarshalAs(UnmanagedType.BStr)] string eTag);

        /// <summary>
        /// When called with no arguments, the defaults send an empty href and an index of -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1071)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLStyleSheet createStyleSheet([In, MarshalAs(UnmanagedType.BStr)] string bstrHref = "", [In] int lIndex = -1);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1087)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLElementCollection getElementsByTagName([In, MarshalAs(UnmanagedType.BStr)] string v);
    }
}
