/*
 * Holds the analytic state of one email journey. Each part is created empty when the context is
 * constructed, so the Switch, EmailDetails and Attachments references stay the same for the life
 * of the context. Rbp starts null and is set once through SetRbpAnalytics. ParentEmailDetails is
 * replaced as a whole by CreateParentEmailDetails, which reads the parent MailItem through Outlook
 * interop and swallows any failure.
 */
using System;
using System.Collections.Generic;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal class JourneyContext : IJourneyContext
    {
        /// <summary>
        /// Used only to look up the parent's internet message id.
        /// </summary>
        private readonly IMailProperties _mailProperties;

        public IRbpAnalytics Rbp { get; private set; }

        public IList<AttachmentAnalytics> Attachments { get; } = new List<AttachmentAnalytics>();

        public ISwitchAnalytics Switch { get; } = new SwitchAnalytics();

        public IDecryptedSwitchAnalytics DecryptedSwitch { get; set; } = new DecryptedSwitchAnalytics();

        public IEmailAnalytics EmailDetails { get; } = new EmailAnalytics();

        /// <summary>
        /// Starts as an empty EmailAnalytics, so readers see a non-null value even if
        /// CreateParentEmailDetails is never called or fails early.
        /// </summary>
        public IEmailAnalytics ParentEmailDetails { get; private set; } = new EmailAnalytics();

        public JourneyContext(IMailProperties mailProperties)
        {
            _mailProperties = mailProperties;
        }

        public void SetRbpAnalytics(RbpAnalytics rbpAnalytics)
        {
            // The first non-null value wins, and later calls are ignored. Passing null leaves Rbp
            // unset, so a later call can still set it.
            if (Rbp == null) Rbp = rbpAnalytics;
        }

        public void CreateParentEmailDetails(MailItem parentItem, bool withSubject, ResponseType type)
        {
            try
            {
                var parentInternetMessageId = parentItem.GetInternetMessageId(_mailProperties); 
                // When withSubject is false, the parent subject is recorded as the literal "-#-".
                var subject = withSubject ? parentItem.Subject : "-#-";
                var sender = Internal.AddressBook.GetSmtpAddress(parentItem.Sender.Address);

                // Built only after the id, subject and sender have all been read. If any of those
                // reads throws, the previous ParentEmailDetails stays in place.
                ParentEmailDetails = new EmailAnalytics(parentInternetMessageId, subject, sender);

                // Reply and ReplyAll count the parent's sender as a recipient. Forward adds no
                // recipients.
                if (type == ResponseType.Reply || type == ResponseType.ReplyAll)
                {
                    ParentEmailDetails.Recipients.Add(ParentEmailDetails.Sender);
                }

                // ReplyAll also adds every parent recipient, with no removal of duplicates. For
                // example, replying to all on a mail from a@x to b@x and a@x gives the list [a@x,
                // b@x, a@x].
                if (type == ResponseType.ReplyAll)
                {
                    foreach (Microsoft.Office.Interop.Outlook.Recipient recipient in parentItem.Recipients)
                    {
                        try
                        {
                            var recipientSmtpAddress = Internal.AddressBook.GetSmtpAddress(recipient.Address);
                            // Recipients whose address resolves to null or empty are skipped.
                            if (string.IsNullOrEmpty(recipientSmtpAddress)) continue;
                            
                            ParentEmailDetails.Recipients.Add(recipientSmtpAddress);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
