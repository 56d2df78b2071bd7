/*
 * Builds a snapshot of a decrypted mail's sender address, Internet message id and media details,
 * which a journey receives through SetDecryptedAnalytics. The explorer overload reads the sender
 * and media fields from the preview view model and the message id from the first selected mail.
 * The inspector overload reads the sender and message id from the wrapper's MailItem, uses
 * ingestion properties from the service locator, and leaves the media fields null.
 */
using CommonServiceLocator;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class DecryptedSwitchAnalytics : IDecryptedSwitchAnalytics
    {
        public string SenderAddress { get; set; }
        public string InternetMessageId { get; set; }
        public string MediaLabel { get; set; }
        public string MediaId { get; set; }

        /// <summary>
        /// Any field whose source is missing stays null. Outlook Selection is 1-based, so item 1 is
        /// the first selected item.
        /// </summary>
        public static IDecryptedSwitchAnalytics CreateFromWrapper(SdxExplorerWrapper explorerWrapper)
        {
            var decryptedSwitchAnalytics = new DecryptedSwitchAnalytics();
            // With any other view model type, the sender and media fields stay null, but the
            // message id can still be filled from the selection below.
            if (explorerWrapper.PreviewViewModel is SdxPreviewViewModel previewViewModel)
            {
                decryptedSwitchAnalytics.SenderAddress = previewViewModel.Sender?.Address;
                decryptedSwitchAnalytics.MediaLabel = previewViewModel.MediaLabel;
                // A missing MediaId leaves null rather than an empty string.
                decryptedSwitchAnalytics.MediaId = previewViewModel.MediaId?.ToString();
            }
            if(explorerWrapper.Item is Explorer explorer)
            {
                if (explorer.Selection.Count > 0 && explorer.Selection[1] is MailItem mailItem)
                {
                    // A failure to read the message id is swallowed, so the other fields are still
                    // returned.
                    try
                    {
                        decryptedSwitchAnalytics.InternetMessageId = mailItem.GetInternetMessageId(explorerWrapper.MailProperties);
                    }
                    catch
                    {
                    }
                }
            }
            return decryptedSwitchAnalytics;
        }

        /// <summary>
        /// Unlike the explorer overload, exceptions from these lookups are not caught here.
        /// </summary>
        public static IDecryptedSwitchAnalytics CreateFromWrapper(ISdxWrapper inspectorWrapper)
        {
            var decryptedSwitchAnalytics = new DecryptedSwitchAnalytics();
            // For a non-mail item, the snapshot is returned with every field null.
            if (inspectorWrapper.Item is MailItem mailItem)
            {
                // An IMailFinder must be resolvable from the service locator. Its ingestion
                // properties are what GetItemSender uses to find the sender.
                var ingestionProperties = ServiceLocator.Current.GetInstance<IMailFinder>().GetIngestionMailItemProperties(mailItem);
                decryptedSwitchAnalytics.SenderAddress = mailItem.GetItemSender(ingestionProperties)?.Address;
                decryptedSwitchAnalytics.InternetMessageId = mailItem.GetInternetMessageId(inspectorWrapper.MailProperties);
            }
            return decryptedSwitchAnalytics;
        }
    }
}
