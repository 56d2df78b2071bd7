/*
 * Holds the subject, sender, message id and two recipient lists of one email. The message id is
 * get-only, so only the three-argument constructor sets it; the parameterless constructor leaves
 * it null, and both lists start empty.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    using System.Collections.Generic;

    internal class EmailAnalytics : IEmailAnalytics
    {
        public IList<string> Recipients { get; set; } = new List<string>();

        public IList<string> SuppressedRecipients { get; set; } = new List<string>();

        public EmailAnalytics(string internetMessageId, string parentSubject, string senderAddress)
        {
            InternetMessageId = internetMessageId;
            Subject = parentSubject;
            Sender = senderAddress;
        }

        public EmailAnalytics()
        {
        }

        public string Subject { get; set; }

        public string Sender { get; set; }

        public string InternetMessageId { get; }
    }
}
