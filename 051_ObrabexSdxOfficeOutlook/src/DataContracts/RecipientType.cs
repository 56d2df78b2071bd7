/*
 * Recipient kinds with fixed numbers; zero is Unknown, so an unset value reads as Unknown.
 */
namespace Obrabex.Sdx.Office.Outlook.DataContracts
{
    public enum RecipientType
    {
        Unknown = 0,
        To = 1,
        Cc = 2,
        Bcc = 3,
        Sender = 4,
    }
}
