/*
 * Declares the IDispatch view of a message's attachment collection, which can be enumerated and
 * extended through Add.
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
    [Guid("0006303C-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Attachments : IEnumerable
    {
        /// <summary>
        /// Add returns the new Attachment. Source is passed as a VARIANT, and Type, Position and
        /// DisplayName go as missing when omitted. Type takes an OlAttachmentType value.
        /// </summary>
        [DispId(101)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Outlook.Attachment Add([In] [MarshalAs(UnmanagedType.Struct)] object Source, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Type, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object Position, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object DisplayName);
    }
}
