/*
 * Declares the IDispatch view of a mail item's property collection. Existing properties are read
 * through the indexer, and user-defined ones are created with Add.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("000630A8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface ItemProperties : IEnumerable
    {
        /// <summary>
        /// DispId 0 makes this the default member. Index is a VARIANT, so either a position or a
        /// property name can be passed.
        /// </summary>
        [DispId(0)]
        ItemProperty this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Type is an OlUserPropertyType value, which sets how Outlook stores the new property's
        /// Value.
        /// </summary>
        [DispId(102)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ItemProperty Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object AddToFolderFields, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object DisplayFormat);
    }
}
