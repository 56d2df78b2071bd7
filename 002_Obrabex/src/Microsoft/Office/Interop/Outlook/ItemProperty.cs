/*
 * Declares the IDispatch view of one item property, whose Value is its default member and is read
 * and written as a VARIANT.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Value")]
    [Guid("000630A7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface ItemProperty
    {
        /// <summary>
        /// Get and set both go through DispId 0, the dispatch default member, and marshal the
        /// object as a VARIANT.
        /// </summary>
        [DispId(0)]
        object Value
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;

            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            set;
        }
    }
}
