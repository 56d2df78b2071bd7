/*
 * Exposes the mail fields that risk-based protection reads: classification, identifiers,
 * threading, sender addresses, subject, message class, body, recipients, and a property accessor
 * for further properties.
 */
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages
{
    internal interface IMailItemChange
    {
        string ClassificationId { get; }
        string DefaultClassificationId { get; }
        long ClassificationSensitivity { get; }
        string EmailIdentifier { get; }
        string ConversationIndex { get; }
        string InReplyTo { get; }
        string SendingFromAddress { get; }
        string SendingSenderAddress { get; }
        string Subject { get; }
        string MessageClass { get; }
        string Body { get; }
        DataContracts.Recipient[] Recipients { get; }
        PropertyAccessor PropertyAccessor { get; }
    }
}
