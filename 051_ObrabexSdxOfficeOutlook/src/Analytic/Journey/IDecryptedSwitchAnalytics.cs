/*
 * Four string values describing a decrypted package, matching the fields of the PackageDecrypted
 * event.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal interface IDecryptedSwitchAnalytics
    {
        string SenderAddress { get; set; }
        string InternetMessageId { get; set; }
        string MediaLabel { get; set; }
        string MediaId { get; set; }
    }
}
