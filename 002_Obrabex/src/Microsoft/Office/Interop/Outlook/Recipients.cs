/*
 * Declares the IDispatch view of a message's recipient list, which can be enumerated and extended
 * through Add.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Item")]
    [Guid("0006303B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Recipients : IEnumerable
    {
        /// <summary>
        /// Name is marshalled as a BSTR; the returned Recipient can have its Type set before
        /// Resolve is called.
        /// </summary>
        [DispId(111)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient Add([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }
}
