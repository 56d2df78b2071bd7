/*
 * Subject, sender, message id and recipient lists of an email; the message id is read-only through
 * this interface.
 */
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal interface IEmailAnalytics
    {
        string Subject { get; set; }

        string Sender { get; set; }

        string InternetMessageId { get; }

        IList<string> Recipients { get; set; }

        IList<string> SuppressedRecipients { get; set; }
    }
}
