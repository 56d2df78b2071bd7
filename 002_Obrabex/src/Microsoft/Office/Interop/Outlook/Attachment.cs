/*
 * Declares a late-bound COM interface for an Outlook attachment. Its one member returns the
 * attachment's PropertyAccessor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063007-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Attachment
    {
        /// <summary>
        /// The property is resolved through IDispatch by this DispId, so the number must match
        /// Outlook's.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
