/*
 * Declares the IDispatch view of one message recipient, whose role can be read or set and whose
 * name can be resolved to an address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook {
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063045-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Recipient {
        /// <summary>
        /// Type is an integer role code, such as To or CC.
        /// </summary>
        [DispId(3093)]
        int Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3093)]
            get;
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3093)]
            set;
        }

        /// <summary>
        /// Returns false when Outlook cannot match the name to an address.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(113)]
        bool Resolve();
    }
}
