/*
 * Gets the MAPI property accessor of the wrapped item when that item is a mail item, or null for
 * any other item type.
 */
using System.Diagnostics.CodeAnalysis;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    [ExcludeFromCodeCoverage]
    internal static class PropertyAccessorFinder
    {
        public static Outlook.PropertyAccessor Find(ISdxItemWrapper itemWrapper)
            => (itemWrapper.Item as Outlook.MailItem)?.PropertyAccessor;

    }
}
