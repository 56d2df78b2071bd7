namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded interop declaration of the MSHTML document (late bound through IDispatch), with the one
    /// member the message template calls.
    /// </summary>
    [
        ComImport,
        InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
        Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")
    ]
    internal interface HTMLDocument
    {
        [DispId(1077)]
        bool execCommand([In, MarshalAs(UnmanagedType.BStr)] string cmdID, [In] bool showUI, [In, Optional] object value);
    }
}
