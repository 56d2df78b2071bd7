/*
 * Reads a mail's Internet message ID through Outlook's PropertyAccessor by its MAPI property tag,
 * giving an empty MailProperties when the read fails with a COM error.
 */
using System.Runtime.InteropServices;
using Obrabex.libraries.OutlookDeveloperFramework.Wrappers;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders
{
    /// <summary>Reads the transport properties through the item's property accessor; a missing one stays null.</summary>
    public sealed class MailPropertiesReader : IMailProperties
    {
        private const string InternetMessageId = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";

        public MailProperties FromOutlook(MailWrapper mail)
        {
            try
            {
                // A null wrapper, a non-mail item or a non-string value all give a null MessageId
                // without reaching the catch.
                return new MailProperties { MessageId = (mail?.Item as Outlook.MailItem)?.PropertyAccessor.GetProperty(InternetMessageId) as string };
            }
            catch (COMException)
            {
                return new MailProperties();
            }
        }
    }
}
