namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Element returned by createElement; callers cast it to the specific element interface.
    /// </summary>
    [
        ComImport,
        Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"),
        TypeIdentifier
    ]
    public interface IHTMLElement
    {
    }
}
