namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the HTML document: the type the WebBrowser's Document is cast to.
    /// </summary>
    [
        ComImport,
        Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface HTMLDocument : DispHTMLDocument
    {
    }
}
