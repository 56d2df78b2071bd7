/*
 * Reads three transport ids from a sent Outlook mail through its PropertyAccessor. The internet
 * message id comes from an extension method, while the email identifier and the sender SMTP
 * address are read by schema name. Read returns null when the lookup throws and also when the
 * value is not a string, so a missing property gives a null field instead of an exception.
 */
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>The transport ids of a sent mail that the V1 search executor ingests; a missing one is null.</summary>
    internal sealed class SentMailProperties
    {
        public string MessageId { get; set; }

        public string EmailIdentifier { get; set; }

        public string SenderSmtpAddress { get; set; }
    }

    internal static class SentMailPropertiesExtensions
    {
        /// <summary>PR_SENDER_SMTP_ADDRESS.</summary>
        private const string SENDER_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x5D01001F";

        public static SentMailProperties FromOutlook(this Outlook.MailItem mail)
        {
            // The accessor is fetched once and shared by all three reads.
            var propertyAccessor = mail.PropertyAccessor;
            return new SentMailProperties
            {
                MessageId = propertyAccessor.GetInternetMessageId(),
                EmailIdentifier = Read(propertyAccessor, PropertyAccessorExtensions.MESSAGE_IDENTIFIER),
                SenderSmtpAddress = Read(propertyAccessor, SENDER_SMTP_ADDRESS)
            };
        }

        private static string Read(Outlook.PropertyAccessor propertyAccessor, string schemaName)
        {
            try
            {
                return propertyAccessor.GetProperty(schemaName) as string;
            }
            catch
            {
                return null;
            }
        }
    }
}
