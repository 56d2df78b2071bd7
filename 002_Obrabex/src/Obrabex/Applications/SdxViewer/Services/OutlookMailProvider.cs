/*
 * Opens a new Outlook reply window pre-filled with a body, a subject, To and CC recipients and
 * attachments. CreateMessage returns at once; a background MTA thread obtains the Outlook
 * application through COM, builds the MailItem and displays it without blocking.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Obrabex.Applications.SdxViewer.Services
{
    internal sealed class OutlookMailProvider : IOutlookMailProvider
    {
        /// <summary>
        /// Name of the yes/no user property that is set to true on replies.
        /// </summary>
        private const string ReplyMessageProperty = @"switch.messagereply";
        /// <summary>
        /// MAPI property tags written through PropertyAccessor on attachments that have a
        /// ContentId.
        /// </summary>
        private const string PrAttachContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001F";
        private const string PrAttachMimeTag = "http://schemas.microsoft.com/mapi/proptag/0x370E001E";
        private Application _application;

        public void CreateMessage(string[] recipientsTo, string[] recipientsCc, string subject, string htmlBody, string plainBody, bool isReply, IEnumerable<AttachmentInfo> attachments)
        {
            var thread = new Thread(() =>
            {
                // Each read of Application attaches to Outlook or starts it; if the created item
                // is not a MailItem, nothing else happens.
                var newMail = Application.CreateItem(OlItemType.olMailItem) as MailItem;

                if (newMail != null)
                {
                    newMail.BodyFormat = OlBodyFormat.olFormatHTML;

                    if (isReply)
                    {
                        newMail.ItemProperties.Add(ReplyMessageProperty, OlUserPropertyType.olYesNo);
                        newMail.ItemProperties[ReplyMessageProperty].Value = true;
                    }

                    if (!string.IsNullOrEmpty(htmlBody))
                    {
                        // A non-empty HTML body takes precedence and gets two leading line breaks;
                        // otherwise the plain body goes to Body with a leading CRLF.
                        newMail.HTMLBody = "<br><br> " + htmlBody;
                    }
                    else
                    {
                        newMail.Body = "\r\n " + plainBody;
                    }

                    if (!string.IsNullOrEmpty(subject))
                    {
                        // StartsWith is case-sensitive, so "RE: Hi" stays as it is while "Re: Hi"
                        // becomes "RE: Re: Hi"; a null or empty subject yields "RE: ".
                        newMail.Subject = subject.StartsWith("RE:") ? subject : "RE: " + subject;
                    }
                    else
                    {
                        newMail.Subject = "RE: " + subject;
                    }

                    // Null recipient arrays are treated as empty; each address is added, typed as
                    // To or CC, and resolved.
                    foreach (var account in recipientsTo ?? new string[0])
                    {
                        var recipient = newMail.Recipients.Add(account);
                        recipient.Type = (int)OlMailRecipientType.olTo;
                        recipient.Resolve();
                    }

                    foreach (var account in recipientsCc ?? new string[0])
                    {
                        var recipient = newMail.Recipients.Add(account);
                        recipient.Type = (int)OlMailRecipientType.olCC;
                        recipient.Resolve();
                    }

                    foreach (var attachmentInfo in attachments ?? new AttachmentInfo[0])
                    {
                        // Attached by value at position 1 under its display name; attachments with
                        // a ContentId additionally get the content id and MIME tag properties.
                        var attachment = newMail.Attachments.Add(attachmentInfo.Filename, OlAttachmentType.olByValue, 1, attachmentInfo.DisplayName);
                        if (!string.IsNullOrEmpty(attachmentInfo.ContentId))
                        {
                            var propertyAccessor = attachment.PropertyAccessor;
                            propertyAccessor.SetProperty(PrAttachContentId, attachmentInfo.ContentId);
                            propertyAccessor.SetProperty(PrAttachMimeTag, attachmentInfo.MimeType);
                        }
                    }

                    // The inspector is taken before Display(false), which opens the window without
                    // blocking, and Activate then brings that window to the front.
                    var inspector = newMail.GetInspector;
                    newMail.Display(false);
                    inspector.Activate();
                }
            });

            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        private Application Application
        {
            get
            {
                try
                {
                    // GetActiveObject attaches to a running Outlook; when it throws, a new
                    // instance is created from the class id. The field is overwritten on every
                    // read.
                    _application = Marshal.GetActiveObject("Outlook.Application") as Application;
                }
                catch
                {
                    _application = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
                }

                return _application;
            }
        }
    }
}
