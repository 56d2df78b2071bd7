using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Embedded COM coclass interface of a mail item.</summary>
    [ComImport]
    [Guid("00063034-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface MailItem : _MailItem
    {
    }
}
