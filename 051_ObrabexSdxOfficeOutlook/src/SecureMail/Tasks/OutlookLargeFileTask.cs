/*
 * Sends the Outlook message that follows a large-file upload once the session reports the matching
 * task as complete. ShouldRun checks the session's task list and either approves a run or flags
 * that the tray task has disappeared. OnRun then either cancels and cleans up, or builds a new
 * MailItem from the DEM policy text, the stored base64 MIME body, the recipients and the sender
 * settings. It stamps a header, sends the message, cancels the session task and deletes
 * TemporaryDirectory. The static ServiceLocator must be assigned before any instance is
 * constructed or run.
 */
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Sdx.Mail;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;
using System;
using System.IO;
using System.Linq;
using Accounts = Obrabex.Sdx.Office.Outlook.Internal.Accounts;
using Exception = System.Exception;
using Recipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    /// <summary>
    /// The settable properties carry the captured message details into OnRun. TemporaryDirectory
    /// must still hold the inline attachment files named in the MIME body, and the "files"
    /// subfolder, until the send finishes.
    /// </summary>
    public sealed class OutlookLargeFileTask : BaseTask
    {
        /// <summary>
        /// Set by ShouldRun when the session no longer lists this task's Id; OnRun then cancels and
        /// cleans up instead of sending.
        /// </summary>
        bool _trayTaskRemoved;
        readonly IMailComposeEvents _composeEvents;
        readonly IEsiRegistry _registry;

        public static CommonServiceLocator.IServiceLocator ServiceLocator { get; set; }

        public string TemporaryDirectory { get; set; }

        public string SenderSmtpAccountAddress { get; set; }

        public string SenderAddress { get; set; }

        public Recipient[] Recipients { get; set; }

        public bool ReadReceiptRequested { get; set; }

        public OlImportance Importance { get; set; }

        public MediaInfo MediaInfo { get; set; }

        public string LftStorageMessageBody { get; set; }

        public Guid OpinionContextId { get; set; }

        public OutlookLargeFileTask()
            : base(Guid.NewGuid())
        {
            // Resolved once here, so the static ServiceLocator must already be set when this
            // constructor runs.
            _composeEvents = ServiceLocator.GetInstance<IMailComposeEvents>();
            _registry = ServiceLocator.GetInstance<IEsiRegistry>();
        }

        public OutlookLargeFileTask(Guid id)
            : base(id)
        {
        }

        protected override void OnRun()
        {
            var session = ServiceLocator.GetInstance<IEsiSession>();

            // ShouldRun returned true only because the task vanished from the session list, so
            // cancelling and marking Complete ends the task without sending anything.
            if (_trayTaskRemoved)
            {
                session.Tasks().Cancel(Id);
                Cleanup();
                State = TaskState.Complete;
                return;
            }

            // When logged out, OnRun returns without changing State, and ShouldRun also refuses to
            // run until a user account is present again.
            var userAccountInfo = session.Policies().UserAccountInfo;
            if (userAccountInfo == null)
            {
                return;
            }

            try
            {
                var demsPolicy = session.Policies().GetDemPolicy();
                var templateExpander = MediaInfo.Properties.CreateTemplateExpander(DateTime.Now, MediaInfo.Id, MediaInfo.Contents.MediaLabel, userAccountInfo);
                // The DEM is matched by the media's DEMId. When none matches, dem is null and the
                // server-upload configuration below is null too, so the test at the body step
                // takes the branch that merges the stored MIME body.
                var dem = demsPolicy.Mechanisms.FirstOrDefault(d => d.Id == MediaInfo.DEMId);
                // Finds the same mechanism again by dem.Id and keeps its configuration only if it
                // is a ServerUpload_DEMConfiguration; any other configuration type yields null.
                var serverUploadDemConfiguration = demsPolicy.Mechanisms.FirstOrDefault(x => x.Id == dem?.Id)?.Configuration as Obrabex.Sdx.ClientServer.CommonData.ClientPolicies.ServerUpload_DEMConfiguration;
                var demText = demsPolicy.GetDEMText(dem, MediaInfo.Properties.SecurityLabelId);
                // Both bodies come from the DEM template expanded with the current local time, the
                // media id, its label and the user account info.
                var htmlBody = templateExpander.ExpandHtml(demText.TextHtml);
                var plainBody = templateExpander.Expand(demText.Text);

                // The result of CreateItem is cast with as, so if Outlook returns anything other
                // than a MailItem nothing is sent and State stays unchanged.
                var mailItem = Globals.SwitchAddin.Application.CreateItem(OlItemType.olMailItem) as MailItem;
                if (mailItem != null)
                {
                    var subject = MediaInfo.Properties.Description;
                    // Stamps OpinionContextId on the new item before it is wrapped.
                    mailItem.PropertyAccessor.SetOpinionContextId(OpinionContextId);

                    ISdxItemWrapper wrapper = new SdxMailItemWrapper(ServiceLocator.GetInstance<IMediaInfoProvider>(),
                        session,
                        ServiceLocator.GetInstance<IPolicyProvider>())
                        .WithItem(mailItem);

                    wrapper.SwitchDisabledForItem = true;
                    wrapper.Subject = subject;
                    // Unless the DEM configuration asks to encrypt the complete message, the
                    // original message from LftStorageMessageBody is decoded and the DEM text is
                    // placed in front of it. A null configuration counts as not asking. Otherwise
                    // the body is the DEM HTML alone.
                    if (serverUploadDemConfiguration?.EncryptCompleteMessage != true)
                    {
                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(LftStorageMessageBody)))
                        {
                            var mimeMessage = new MimeMessage(ms, true, true);
                            if (mimeMessage.HasHtmlView)
                            {
                                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                                doc.LoadHtml(mimeMessage.HtmlView.Content);
                                // The expanded DEM HTML is inserted as the first child of the
                                // original body element, so it appears above the original content.
                                HtmlAgilityPack.HtmlNode docBody = doc.DocumentNode.SelectSingleNode("//body");
                                HtmlAgilityPack.HtmlNode clientMessageCalloutHTML = HtmlAgilityPack.HtmlNode.CreateNode(htmlBody);
                                docBody.PrependChild(clientMessageCalloutHTML);

                                wrapper.HtmlBody = doc.DocumentNode.InnerHtml;
                            }
                            else
                            {
                                // Plain-text case: the expanded DEM text is concatenated directly
                                // before the original text, with no separator added here.
                                wrapper.Body = plainBody + mimeMessage.PlainTextView.Content;
                            }
                            foreach (var inlineAttachment in mimeMessage.GetInlineAttachments())
                            {
                                // Inline parts are attached from TemporaryDirectory by their MIME
                                // name and keep their Content-ID, so cid references in the HTML
                                // still point at them.
                                wrapper.AttachmentsViewModel.AddInlineAttachment(Path.Combine(TemporaryDirectory, inlineAttachment.Name), inlineAttachment.Name, inlineAttachment.ContentId);
                            }
                        }
                    }
                    else
                    {
                        wrapper.HtmlBody = htmlBody;
                    }
                    wrapper.ReadReceiptRequested = ReadReceiptRequested;
                    wrapper.Importance = Importance;
                    // Each flattened recipient is added by SMTP address, with its type cast to the
                    // Outlook recipient type integer.
                    foreach (var recipient in Recipients.Flatten())
                    {
                        wrapper.Recipients.Add(recipient.Smtp).Type = (int)recipient.Type;
                    }
                    if (!demText.AddBcc.IsNullOrEmpty())
                    {
                        foreach (var bccRecipient in demText.AddBcc.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(bcc => wrapper.Recipients.Add(bcc)))
                        {
                            bccRecipient.Type = (int)OlMailRecipientType.olBCC;
                        }
                    }

                    // With no configured sending account, this falls back to the current user's
                    // Exchange primary SMTP address. Any exception is only traced, and the send
                    // goes ahead.
                    if (string.IsNullOrEmpty(SenderSmtpAccountAddress))
                    {
                        try
                        {
                            SenderSmtpAccountAddress = ((ExchangeUser)Globals.SwitchAddin.Application.Session.CurrentUser.AddressEntry.GetExchangeUser()).PrimarySmtpAddress;
                            if (SenderSmtpAccountAddress == null)
                            {
                                Globals.SwitchAddin.Trace(AddinEventIds.LftTaskSenderSmtpAccountNotConfigured);
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.SwitchAddin.Trace(AddinEventIds.GenericWarning2, "LftAccountSettingFailed", ex);
                        }
                    }
                    // The account is looked up from whatever address is set now, which may still
                    // be null or empty after the fallback.
                    wrapper.SendUsingAccount = Accounts.GetAccountForSmtpAddress(SenderSmtpAccountAddress);
                    if (!string.IsNullOrEmpty(SenderAddress))
                    {
                        try
                        {
                            // SenderAddress is resolved through the MAPI namespace and set as the
                            // item's Sender, separately from the sending account; failures are
                            // traced and ignored.
                            Microsoft.Office.Interop.Outlook.Recipient recip = Globals.SwitchAddin.Application.GetNamespace("MAPI").CreateRecipient(SenderAddress);
                            mailItem.Sender = recip.AddressEntry;
                        }
                        catch (Exception ex)
                        {
                            Globals.SwitchAddin.Trace(AddinEventIds.GenericWarning2, "LftSenderSettingFailed", ex);
                        }
                    }
                    // Resolution happens after every recipient, including BCC, has been added, and
                    // before protection and headers are applied.
                    wrapper.Recipients.ResolveAll();
                    wrapper.AddRiskBasedProtection();
                    // With an LftStorage location in the local machine registry, the header marks
                    // the message unprocessed ("0") and carries the label id and the media GUID.
                    // Without one, the header is marked processed ("1").
                    if (!string.IsNullOrEmpty(_registry.LocalMachineSwitch().LftStorage))
                    {
                        var header = new Obrabex.Sdx.Mail.Headers.StructuredHeader(string.Empty);
                        header.SetField("software", $"outlook plugin/{Utilities.GetAddinVersion()}");
                        header.SetField("labelid", MediaInfo.Properties.SecurityLabelId);
                        header.SetField("processed", "0");
                        // The "N" format writes the GUID as 32 hex digits without hyphens.
                        header.SetField("attachments", MediaInfo.Id.MediaGuid.ToString("N"));
                        HeaderWriter.SetSwitchHeader(SdxItemWrapperAbstraction.CreateForWrapper(wrapper), header);
                        // Decodes the stored MIME message again and replaces whichever body was
                        // set above, so the DEM callout is not kept on this path; inline
                        // attachments are added from TemporaryDirectory here as well.
                        using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(LftStorageMessageBody)))
                        {
                            var mimeMessage = new MimeMessage(ms, true, true);
                            if (mimeMessage.HasHtmlView)
                            {
                                wrapper.HtmlBody = mimeMessage.HtmlView.Content;
                            }
                            else
                            {
                                wrapper.Body = mimeMessage.PlainTextView.Content;
                            }
                            foreach (var inlineAttachment in mimeMessage.GetInlineAttachments())
                            {
                                wrapper.AttachmentsViewModel.AddInlineAttachment(Path.Combine(TemporaryDirectory, inlineAttachment.Name), inlineAttachment.Name, inlineAttachment.ContentId);
                            }
                        }
                        // Every file in TemporaryDirectory\files becomes a normal attachment named
                        // after its file name; a missing folder adds none.
                        var filesDir = Path.Combine(TemporaryDirectory, "files");
                        if (Directory.Exists(filesDir))
                        {
                            foreach (var filePath in Directory.GetFiles(filesDir))
                            {
                                wrapper.AttachmentsViewModel.AddNormalAttachment(filePath, Path.GetFileName(filePath));
                            }
                        }
                    }
                    else
                    { 
                        var header = new Obrabex.Sdx.Mail.Headers.StructuredHeader(string.Empty);
                        header.SetField("software", $"outlook plugin/{Utilities.GetAddinVersion()}");
                        header.SetField("processed", "1");
                        HeaderWriter.SetSwitchHeader(SdxItemWrapperAbstraction.CreateForWrapper(wrapper), header);
                    }

                    // Hands the compose events a callback that transfers mail data through an
                    // abstraction over the same wrapper, before Send is called.
                    _composeEvents?.SendingMail(() => MailDataTransferer.MailDataTransfer(SdxItemWrapperAbstraction.CreateForWrapper(wrapper)));

                    // Cancelling the session entry and deleting TemporaryDirectory happen only
                    // after Send, because the attachments are read from that folder.
                    wrapper.Send();
                    Globals.SwitchAddin.Trace(AddinEventIds.LftMessageSendingComplete1, subject);
                    session.Tasks().Cancel(Id);

                    Cleanup();
                    State = TaskState.Complete;
                }
            }
            catch (Exception ex)
            {
                // Any exception is traced with the task Id, and State is not set to Complete by
                // this run.
                Globals.SwitchAddin.Trace(AddinEventIds.LargeFileTaskFailed2, Id, ex.Message);
            }
        }

        /// <summary>
        /// Approves a run only when the task is neither Running nor Complete, the user is logged
        /// in, and the session's task record with the same Id is Complete. A missing record also
        /// returns true, so that OnRun can cancel and clean up.
        /// </summary>
        public override bool ShouldRun()
        {
            var session = ServiceLocator.GetInstance<IEsiSession>();
            try
            {
                if (State == TaskState.Running || State == TaskState.Complete)
                {
                    return false;
                }

                // Don't run if we are logged out
                if (session.Policies().UserAccountInfo == null)
                {
                    return false;
                }

                var task = session.Policies().TaskInformation.FirstOrDefault(x => x.Id.Equals(Id));
                if (task == null)
                {
                    _trayTaskRemoved = true;
                    return true;
                }

                return task.State == TaskState.Complete;
            }
            catch (Exception)
            {
                // Any error while checking is traced at verbose level and treated as not ready.
                Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "OutlookTask ShouldRun failed");
                return false;
            }
        }

        protected override string getTaskType()
        {
            return TaskTypes.OutlookLft;
        }

        //After the email is sent, clear down any unnecessary items that we no longer require
        private void Cleanup()
        {
            // Removes the whole temporary directory, including the inline attachment files and the
            // files subfolder.
            Utilities.DeleteDirectory(TemporaryDirectory);
        }
    }
}
