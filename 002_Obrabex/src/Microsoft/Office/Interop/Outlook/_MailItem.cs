/*
 * Declares the IDispatch view of an Outlook mail message, through which a caller fills in the
 * subject, recipients, body, attachments and custom properties and then shows the message. Each
 * member is invoked by its DispId, so these numbers must match Outlook's type library or the call
 * fails at run time. The collections come back as the Attachments, Recipients and ItemProperties
 * interfaces declared alongside, and BodyFormat uses OlBodyFormat.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface _MailItem
    {
        /// <summary>
        /// Returns the item's live attachment collection; files are added to the message through
        /// its Add.
        /// </summary>
        [DispId(63509)]
        Attachments Attachments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(63509)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Plain-text body. Strings cross COM as BSTRs in both directions.
        /// </summary>
        [DispId(37120)]
        string Body
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(37120)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(37120)]
            set;
        }

        /// <summary>
        /// Declared as a property even though the name reads like a method. Reading it returns
        /// Outlook's Inspector for this item.
        /// </summary>
        [DispId(61502)]
        Inspector GetInspector
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(61502)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Subject line, marshalled as a BSTR for both get and set.
        /// </summary>
        [DispId(55)]
        string Subject
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(55)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(55)]
            set;
        }

        /// <summary>
        /// Modal is optional; when it is omitted, missing is passed and Outlook shows the message
        /// non-modally.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61606)]
        void Display([In][Optional][MarshalAs(UnmanagedType.Struct)] object Modal);

        /// <summary>
        /// HTML form of the body, marshalled as a BSTR like Body.
        /// </summary>
        [DispId(62468)]
        string HTMLBody
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(62468)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;

            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(62468)]
            set;
        }

        /// <summary>
        /// Returns the recipient list, which is filled through Recipients.Add.
        /// </summary>
        [DispId(63508)]
        Recipients Recipients
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(63508)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Gives access to the item's custom properties by name or index.
        /// </summary>
        [DispId(64009)]
        ItemProperties ItemProperties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64009)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Takes an OlBodyFormat value, which crosses COM as its underlying int.
        /// </summary>
        [DispId(64073)]
        OlBodyFormat BodyFormat
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64073)]
            get;

            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(64073)]
            set;
        }
    }
}
