/*
 * Minimal embedded COM interface for setting an item property by schema name through IDispatch;
 * the name is marshalled as a BSTR and the value as a VARIANT.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Embedded COM type (Outlook's _PropertyAccessor); only SetProperty is declared.</summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0006302D-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface PropertyAccessor
    {
        [DispId(64069)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetProperty([In][MarshalAs(UnmanagedType.BStr)] string SchemaName, [In][MarshalAs(UnmanagedType.Struct)] object Value);
    }
}
