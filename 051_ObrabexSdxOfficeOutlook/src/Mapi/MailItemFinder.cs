using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    /// <summary>
    /// Locates A Mail Item
    /// </summary>
    internal sealed class MailItemFinder
    {
        /// <summary>
        /// Returns a mail item from the Sdx Item Wrapper.
        /// </summary>
        /// <param name="sdxItemWrapper">A wrapper around a collection of mutually exclusive Mail Items</param>
        public static MailItem Find(ISdxItemWrapper sdxItemWrapper)
        {
            // Any item that is not a MailItem, such as a meeting or task item, gives null, so
            // callers must check for null.
            if (sdxItemWrapper.Item is MailItem mailItem) 
            {
                    return mailItem; 
            }

            // A null wrapper is not guarded against and throws before this line is reached.
            return null;
        }
    }
}
