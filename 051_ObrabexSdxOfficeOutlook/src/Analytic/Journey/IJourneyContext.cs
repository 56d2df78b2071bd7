/*
 * State of one email journey: attachments, switch package data, decrypted package data, RBP
 * opinion data, and details of the email and of its parent. RBP data and parent details are set
 * only through the two methods.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal interface IJourneyContext
    {
        IList<AttachmentAnalytics> Attachments { get; }
        ISwitchAnalytics Switch { get; }
        IDecryptedSwitchAnalytics DecryptedSwitch { get; set; }
        IRbpAnalytics Rbp { get; }
        IEmailAnalytics EmailDetails { get; }
        IEmailAnalytics ParentEmailDetails { get; }
        void SetRbpAnalytics(RbpAnalytics rbpAnalytics);
        void CreateParentEmailDetails(MailItem parentItem, bool withSubject, ResponseType type);
    }
}
