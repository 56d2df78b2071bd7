/*
 * Declares just enough of the mail application's automation interface to create new items through
 * late-bound IDispatch calls; the DispId selects the member and ItemType selects the kind of item.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Embedded COM type (Outlook's _Application); only CreateItem is declared.</summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063001-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface Application
    {
        [DispId(266)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
    }
}
