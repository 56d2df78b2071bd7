/*
 * Collection of HTML elements that foreach can walk through IEnumerable. Its item method, with
 * DispId 0 and marked as the default member, looks up an element by name or by index, both passed
 * as optional VARIANTs.
 */
namespace mshtml
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [
        ComImport,
        DefaultMember("item"),
        Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface IHTMLElementCollection : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object index);
    }
}
