/*
 * Records the steps of one email's journey as analytics events. Each event method calls Store on
 * one of four stores with an event id, this instance's journey id and the event's own values. The
 * setter methods write no event; they fill the shared journey context, and later events such as
 * SendEmailSucceeded, Encrypting and ScoreRulesCompleted read from it. The setters must therefore
 * run before those events, or the events carry nulls or throw. DefaultEmailJourney implements the
 * same interface with empty bodies, so calls through it record nothing.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Obrabex.Sdx.Office.Outlook.Analytic.Id;
    using Obrabex.Sdx.Office.Outlook.Analytic.Stores;
    using Obrabex.Sdx.PackageProcessor;
    using Microsoft.Office.Interop.Outlook;
    using Newtonsoft.Json;

    /// <summary>
    /// Each event goes to exactly one store, chosen by topic: general email events, LFT panel and
    /// attachment events, RBP panel and call events, or DLP dialog, capture and engine events.
    /// </summary>
    internal sealed class EmailJourney : IEmailJourney
    {
        private readonly IAnalyticsStore _emailStore;
        private readonly IAnalyticsStore _lftStore;
        private readonly IAnalyticsStore _preventStore;
        private readonly IAnalyticsStore _dlpStore;
        /// <summary>
        /// Shared state that the setter methods write and the event methods read: attachments,
        /// switch and package values, RBP calls, and the current and parent email details.
        /// </summary>
        private readonly IJourneyContext _context;
        /// <summary>
        /// One id per journey, written with every event, so all events of this email can be grouped
        /// by it.
        /// </summary>
        private readonly string _id;

        public EmailJourney(
            IAnalyticsStore emailStore,
            IAnalyticsStore lftStore,
            IAnalyticsStore preventStore,
            IAnalyticsStore dlpStore,
            IJourneyContext journeyContext)
        {
            // Format "n" gives 32 hex digits with no hyphens; the id is made once here and never
            // changes for this object.
            _id = Guid.NewGuid().ToString("n");
            _emailStore = emailStore;
            _lftStore = lftStore;
            _preventStore = preventStore;
            _dlpStore = dlpStore;
            _context = journeyContext;
        }

        public void Subject(string subject)
        {
            _emailStore.Store(AnalyticJourneyId.Subject, _id, subject);
        }

        public void Classification(string classification)
        {
            _emailStore.Store(AnalyticJourneyId.Classification, _id, classification);
        }

        public void DlpCapture(string scoreCapture)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpCapture, _id, scoreCapture);
        }

        public void DlpDialogDisplayed(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories)
        {
            // Tags and categories are written as JSON arrays, for example ["a","b"], while the
            // attachment and recipient events join their lists with ";".
            _dlpStore.Store(AnalyticJourneyId.DlpDialogDisplayed, _id, opinionContextId, message, JsonConvert.SerializeObject(tags), JsonConvert.SerializeObject(dlpCategories));
        }

        public void DlpDialogDropDownSelection(string opinionContextId, string selection)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpDialogDropDownSelection, _id, opinionContextId, selection);
        }

        public void DlpDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories, string userChoice)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpDialogAccepted, _id, opinionContextId, message, JsonConvert.SerializeObject(tags), JsonConvert.SerializeObject(dlpCategories), userChoice);
        }

        public void DlpDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags, string answer, IEnumerable<string> dlpCategories, string userChoice)
        {
            // The answer is written between the tags and the categories, in the same order as the
            // parameters.
            _dlpStore.Store(AnalyticJourneyId.DlpDialogAcceptedWithAnswer, _id, opinionContextId, message, JsonConvert.SerializeObject(tags), answer, JsonConvert.SerializeObject(dlpCategories), userChoice);
        }

        public void DlpDialogCancel(string message, string opinionContextId, IEnumerable<string> dlpCategories)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpDialogCancelled, _id, opinionContextId, message, JsonConvert.SerializeObject(dlpCategories));
        }

        public void DialogAccepted(string message)
        {
            _emailStore.Store(AnalyticJourneyId.DialogAccepted, _id, message);
        }

        public void DialogCancel(string message)
        {
            _emailStore.Store(AnalyticJourneyId.DialogCancelled, _id, message);
        }

        public void DlpDataChanged(string dataChanges)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpDataChanged, _id, dataChanges);
        }

        public void SaveToDraft()
        {
            _emailStore.Store(AnalyticJourneyId.SaveToDraft, _id);
        }

        public void Reply()
        {
            // Parent details come from SetParentEmailDetails; the null-conditionals mean that
            // without them the event is still stored, with three nulls in place of id, subject and
            // sender.
            _emailStore.Store(AnalyticJourneyId.Reply, _id, _context.ParentEmailDetails?.InternetMessageId, _context.ParentEmailDetails?.Subject, _context.ParentEmailDetails?.Sender);
        }

        public void ReplyAll()
        {
            _emailStore.Store(AnalyticJourneyId.ReplyAll, _id, _context.ParentEmailDetails?.InternetMessageId, _context.ParentEmailDetails?.Subject, _context.ParentEmailDetails?.Sender);
        }

        public void Forward()
        {
            _emailStore.Store(AnalyticJourneyId.Forward, _id, _context.ParentEmailDetails?.InternetMessageId, _context.ParentEmailDetails?.Subject, _context.ParentEmailDetails?.Sender);
        }

        public void SendEmailClicked()
        {
            // Lists are flattened with ";", so recipients ["a@x","b@y"] become "a@x;b@y"; a
            // missing recipient or attachment list gives an empty string, and missing details or
            // RBP data give nulls.
            _emailStore.Store(AnalyticJourneyId.SendEmailClicked, _id, _context.EmailDetails?.Subject, _context.EmailDetails?.Sender, string.Join(";", _context.EmailDetails?.Recipients ?? Array.Empty<string>()), string.Join(";", _context.Attachments?.Select(x => x.Filename) ?? Array.Empty<string>()), _context.Rbp?.OpinionContextId);
        }

        public void SendEmailSucceeded()
        {
            // Every value is read from the switch context filled by the SetSwitchHeader,
            // SetClassification, SetIsEncrypted, SetPackageSize, SetSwitchTags and
            // SetSwitchKeyWords calls; if no switch context exists, null or empty values are
            // written instead.
            _emailStore.Store(AnalyticJourneyId.SendEmailSucceeded, _id, _context.Switch?.IsEncrypted, _context.Switch?.PackageSize, string.Join(";", _context.Switch?.Tags ?? Array.Empty<string>()), string.Join(";", _context.Switch?.KeyWords ?? Array.Empty<string>()), _context.Switch?.ClassificationLabel, _context.Switch?.SwitchHeader, _context.Rbp?.OpinionContextId);
        }

        /// <summary>
        /// Keeps one entry per attachment id: an existing entry with the same id is removed before
        /// the new one is added, so re-adding id X replaces its data and moves it to the end.
        /// Attachments is read without a null check here, so the list must exist.
        /// </summary>
        public void AddAttachmentContext(AttachmentAnalytics attachmentAnalytics)
        {
            var existingItem = _context.Attachments.FirstOrDefault(x => x.Id == attachmentAnalytics.Id);

            if (existingItem != null)
            {
                _context.Attachments.Remove(existingItem);
            }

            _context.Attachments.Add(attachmentAnalytics);
        }

        public void LftPanelShow()
        {
            _lftStore.Store(AnalyticJourneyId.LftPanelShow, _id);
        }

        public void LftPanelHide()
        {
            _lftStore.Store(AnalyticJourneyId.LftPanelHide, _id);
        }

        public void AddLftAttachment(Guid id)
        {
            // The event is stored even when the id is unknown, with null filename and size;
            // AddAttachmentContext must run first for those details to appear.
            var attachment = _context.Attachments?.FirstOrDefault(a => a.Id == id);

            _lftStore.Store(
                AnalyticJourneyId.LftAddAttachment,
                _id,
                id.ToString(),
                attachment?.Filename,
                attachment?.FileSize);
        }

        public void RemoveLftAttachment(Guid id)
        {
            var attachment = _context.Attachments?.FirstOrDefault(a => a.Id == id);

            // An unknown id writes no event and changes nothing; a known id is logged first and
            // then dropped from the context.
            if (attachment != null)
            {
                _lftStore.Store(AnalyticJourneyId.LftRemoveAttachment, _id, id.ToString(), attachment.Filename);

                _context.Attachments.Remove(attachment);
            }
        }

        public void RemoveAllLftAttachments()
        {
            // The filenames are joined before the list is cleared; clearing first would log an
            // empty string.
            _lftStore.Store(AnalyticJourneyId.LftRemoveAllAttachments, _id, string.Join(";", _context.Attachments?.Select(a => a.Filename) ?? Array.Empty<string>()));

            _context.Attachments?.Clear();
        }

        public void AddAttachment(Guid id)
        {
            // Same lookup as AddLftAttachment, but the event goes to the email store.
            var attachment = _context.Attachments?.FirstOrDefault(a => a.Id == id);

            _emailStore.Store(
                AnalyticJourneyId.AddAttachment,
                _id,
                id.ToString(),
                attachment?.Filename,
                attachment?.FileSize);
        }

        public void RemoveAttachment(Guid id)
        {
            // Same as RemoveLftAttachment but logged to the email store, and it also removes the
            // entry from the shared attachment list.
            var attachment = _context.Attachments?.FirstOrDefault(a => a.Id == id);

            if (attachment != null)
            {
                _emailStore.Store(AnalyticJourneyId.RemoveAttachment, _id, id.ToString(), attachment.Filename);

                _context.Attachments.Remove(attachment);
            }
        }

        public void RbpPanelHide()
        {
            _preventStore.Store(AnalyticJourneyId.RbpPanelHide, _id);
        }

        public void RbpPanelShow()
        {
            _preventStore.Store(AnalyticJourneyId.RbpPanelShow, _id);
        }

        public void MovedToBcc()
        {
            _preventStore.Store(AnalyticJourneyId.MovedToBcc, _id);
        }

        public void RbpPanelRemoveRecipient(string email)
        {
            _preventStore.Store(AnalyticJourneyId.RbpPanelRemoveRecipient, _id, email);
        }

        public void RbpPanelReplaceRecipient(string email)
        {
            _preventStore.Store(AnalyticJourneyId.RbpPanelReplaceRecipient, _id, email);
        }

        public void NewMailInspector()
        {
            _emailStore.Store(AnalyticJourneyId.NewMailInspector, _id);
        }

        public void InlineResponse()
        {
            _emailStore.Store(AnalyticJourneyId.InlineResponse, _id);
        }

        public void PackageDecrypted()
        {
            // DecryptedSwitch is read without a null check, so SetDecryptedAnalytics must be
            // called before this event.
            _emailStore.Store(AnalyticJourneyId.PackageDecrypted, _id, _context.DecryptedSwitch.InternetMessageId, _context.DecryptedSwitch.MediaLabel, _context.DecryptedSwitch.MediaId, _context.DecryptedSwitch.SenderAddress);
        }

        public void UserClosedPreviewPane()
        {
            _emailStore.Store(AnalyticJourneyId.UserClosedPreviewPane, _id);
        }

        public void PermanentDecryptPressed()
        {
            _emailStore.Store(AnalyticJourneyId.PermanentDecryptPressed, _id);
        }

        public void PermanentDecryptAccepted()
        {
            _emailStore.Store(AnalyticJourneyId.PermanentDecryptAccepted, _id);
        }

        public void PermanentDecryptCancelled()
        {
            _emailStore.Store(AnalyticJourneyId.PermanentDecryptCancelled, _id);
        }

        public void PolicyNoteAccepted()
        {
            _emailStore.Store(AnalyticJourneyId.PolicyNoteAccepted, _id);
        }

        public void PolicyNoteDenied()
        {
            _emailStore.Store(AnalyticJourneyId.PolicyNoteDenied, _id);
        }

        public void PolicyNoteCompleted()
        {
            _emailStore.Store(AnalyticJourneyId.PolicyNoteCompleted, _id);
        }

        public void UserRevokedAccess()
        {
            _emailStore.Store(AnalyticJourneyId.UserRevokedAccess, _id);
        }

        public void UserUnrevokedAccess()
        {
            _emailStore.Store(AnalyticJourneyId.UserUnrevokedAccess, _id);
        }

        public void LftPanelOpenFileDialog()
        {
            _lftStore.Store(AnalyticJourneyId.LftPanelOpenFileDialog, _id);
        }

        public void LftRibbonOpenFileDialog()
        {
            _lftStore.Store(AnalyticJourneyId.LftRibbonOpenFileDialog, _id);
        }

        public void LftDragAndDropFile()
        {
            _lftStore.Store(AnalyticJourneyId.LftDragAndDropFile, _id);
        }

        public void RecipientAdded(string email)
        {
            // The first add of an address that was already a recipient of the parent email is
            // recorded as suppressed and not logged; any later add of it is logged. Example:
            // parent recipients {a}: adding a suppresses it, and adding a again stores
            // RecipientAdded. Requires parent details to be set.
            if (_context.ParentEmailDetails.Recipients.Contains(email)
                && !_context.ParentEmailDetails.SuppressedRecipients.Contains(email))
            {
                _context.ParentEmailDetails.SuppressedRecipients.Add(email);
            }
            else
            {
                _emailStore.Store(AnalyticJourneyId.RecipientAdded, _id, email);
            }
        }

        public void RecipientRemoved(string email)
        {
            _emailStore.Store(AnalyticJourneyId.RecipientRemoved, _id, email);
        }

        public void RecipientsResolved(long elapsed)
        {
            // The recipient list comes from AddExpandedRecipients and has no fallback here, so it
            // must be set before this call.
            _emailStore.Store(AnalyticJourneyId.RecipientsResolved, _id, elapsed, string.Join(";", _context.EmailDetails.Recipients));
        }

        public void ComposeNewEmail()
        {
            _emailStore.Store(AnalyticJourneyId.ComposeNewEmail, _id);
        }

        public void RbpCall(string opinionId)
        {
            // Looks up the call recorded by AddRbpCallContext for this opinion; more than one call
            // with the same opinion id makes SingleOrDefault throw, and no match stores the event
            // with null elapsed time and an empty tag list.
            var rbpCall = _context.Rbp?.RbpCalls.SingleOrDefault(x => x.OpinionId == opinionId);

            _preventStore.Store(AnalyticJourneyId.RbpCallSucceeded, _id, _context.Rbp?.OpinionContextId, opinionId, rbpCall?.Elapsed, string.Join(";", rbpCall?.Tags?.Select(tag => tag.Name) ?? Array.Empty<string>()));
        }

        public void RbpCallFailed()
        {
            // Picks the most recent unsuccessful call, so with calls [fail A, ok, fail B] it
            // reports B.
            var rbpCall = _context.Rbp?.RbpCalls.LastOrDefault(analytics => !analytics.Succeeded);

            _preventStore.Store(AnalyticJourneyId.RbpCallFailed, _id, _context.Rbp?.OpinionContextId, rbpCall?.Elapsed, rbpCall?.FailureReason);
        }

        public void SetEmailDetails(string subject, string sender)
        {
            // Only updates the context; these values are written later by SendEmailClicked.
            _context.EmailDetails.Subject = subject;
            _context.EmailDetails.Sender = sender;
        }

        public void AddExpandedRecipients(IList<string> recipients)
        {
            // Replaces the whole recipient list rather than appending; it feeds SendEmailClicked
            // and RecipientsResolved.
            _context.EmailDetails.Recipients = recipients;
        }

        public void SetParentEmailDetails(MailItem item, bool withSubject, ResponseType type)
        {
            // Builds the parent details read by Reply, ReplyAll, Forward and RecipientAdded.
            _context.CreateParentEmailDetails(item, withSubject, type);
        }

        public void SetDecryptedAnalytics(IDecryptedSwitchAnalytics decryptedSwitchAnalytics)
        {
            _context.DecryptedSwitch = decryptedSwitchAnalytics;
        }

        public void DemEngineCompleted(long elapsedMilliseconds, string inSecurityLabelId, string demIdHint, string requestTag, string activeSecurityLabelId)
        {
            _dlpStore.Store(AnalyticJourneyId.DemEngineCompleted, _id, elapsedMilliseconds, inSecurityLabelId, demIdHint, requestTag, activeSecurityLabelId);
        }

        public void ScoreRulesCompleted(long elapsedMilliseconds)
        {
            // Keywords must have been set through SetSwitchKeyWords on an existing switch context,
            // since neither is null-checked here.
            _dlpStore.Store(AnalyticJourneyId.ScoreRulesCompleted, _id, elapsedMilliseconds, string.Join(";", _context.Switch.KeyWords));
        }

        public void Encrypting()
        {
            // Reads the classification and tags set by SetClassification and SetSwitchTags; the
            // switch context and its tags must exist.
            _emailStore.Store(AnalyticJourneyId.Encrypting, _id, _context.Switch.ClassificationLabel, string.Join(";", _context.Switch.Tags));
        }

        public void SetPackageInfo(IPackageInfo packageInfo)
        {
            _context.Switch.SetPackageInfo(packageInfo);
        }

        public void Encrypted()
        {
            _emailStore.Store(AnalyticJourneyId.Encrypted, _id);
        }

        public void EmailJourneyStarted()
        {
            _emailStore.Store(AnalyticJourneyId.EmailJourneyStarted, _id);
        }

        public void EmailJourneyEnded()
        {
            _emailStore.Store(AnalyticJourneyId.EmailJourneyEnded, _id);
        }

        public void DlpCaptureTag(string tag, string value, string matches)
        {
            _dlpStore.Store(AnalyticJourneyId.DlpCaptureTag, _id, tag, value, matches);
        }

        public void DialogSuppressionState(string suppressState)
        {
            _dlpStore.Store(AnalyticJourneyId.DialogSuppressionState, _id, suppressState);
        }

        public void DialogDisplayed(string message)
        {
            _emailStore.Store(AnalyticJourneyId.DialogDisplayed, _id, message);
        }

        /// <summary>
        /// This and the setters below write no event; their values are stored only when
        /// SendEmailSucceeded, Encrypting or ScoreRulesCompleted runs.
        /// </summary>
        public void SetSwitchHeader(string header)
        {
            _context.Switch.SwitchHeader = header;
        }

        public void SetClassification(string classification)
        {
            _context.Switch.ClassificationLabel = classification;
        }

        public void SetIsEncrypted(bool isEncrypted)
        {
            _context.Switch.IsEncrypted = isEncrypted;
        }

        public void SetPackageSize(long size)
        {
            _context.Switch.PackageSize = size;
        }

        public void SetSwitchTags(IEnumerable<string> tags)
        {
            _context.Switch.Tags = tags;
        }

        public void SetSwitchKeyWords(IEnumerable<string> keywords)
        {
            _context.Switch.KeyWords = keywords;
        }

        public void SetRbpAnalytics(RbpAnalytics rbpAnalytics)
        {
            _context.SetRbpAnalytics(rbpAnalytics);
        }

        public void AddRbpCallContext(RbpCallAnalytics rbpCall)
        {
            // Ignored when SetRbpAnalytics has not run, because without RBP context there is
            // nothing to attach the call to.
            _context.Rbp?.AddRbpCall(rbpCall);
        }
    }

    /// <summary>
    /// Every method has an empty body, so calls record nothing and leave no context behind.
    /// </summary>
    internal sealed class DefaultEmailJourney : IEmailJourney
    {
        public void Subject(string subject)
        {
        }

        public void Classification(string classification)
        {
        }
        public void RbpPanelRemoveRecipient(string email)
        {
        }

        public void RbpPanelReplaceRecipient(string email)
        {
        }

        public void DlpDialogDisplayed(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories)
        {
        }

        public void DlpDialogDropDownSelection(string opinionContextId, string selection)
        {
        }

        public void DlpDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories, string userChoice)
        {
        }

        public void DlpDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags, string answer, IEnumerable<string> dlpCategories, string userChoice)
        {
        }

        public void DlpDialogCancel(string message, string opinionContextId, IEnumerable<string> dlpCategories)
        {
        }

        public void DialogCancel(string message)
        {
        }

        public void DlpDataChanged(string dataChanges)
        {
        }

        public void AddAttachmentContext(AttachmentAnalytics attachmentAnalytics)
        {
        }

        public void SendEmailSucceeded()
        {
        }

        public void SetSwitchHeader(string header)
        {
        }

        public void SetClassification(string classification)
        {
        }

        public void SetIsEncrypted(bool isEncrypted)
        {
        }

        public void SetPackageSize(long size)
        {
        }

        public void SetSwitchTags(IEnumerable<string> tags)
        {
        }

        public void SetSwitchKeyWords(IEnumerable<string> keywords)
        {
        }

        public void SetRbpAnalytics(RbpAnalytics rbpAnalytics)
        {
        }

        public void AddRbpCallContext(RbpCallAnalytics fromRbpResponse)
        {
        }

        public void RbpCall(string opinionId)
        {
        }

        public void RbpCallFailed()
        {
        }

        public void SendEmailClicked()
        {
        }

        public void SetEmailDetails(string subject, string sender)
        {
        }

        public void AddExpandedRecipients(IList<string> recipients)
        {
        }

        public void SetParentEmailDetails(MailItem item, bool withSubject, ResponseType type)
        {
        }

        public void SetDecryptedAnalytics(IDecryptedSwitchAnalytics decryptedSwitchAnalytics)
        {
        }

        public void DemEngineCompleted(long elapsedMilliseconds, string inSecurityLabelId, string demIdHint, string requestTag, string activeSecurityLabelId)
        {
        }

        public void ScoreRulesCompleted(long elapsedMilliseconds)
        {
        }

        public void Encrypting()
        {
        }

        public void SetPackageInfo(IPackageInfo packageInfo)
        {
        }

        public void Encrypted()
        {
        }

        public void EmailJourneyStarted()
        {
        }

        public void EmailJourneyEnded()
        {
        }

        public void SaveToDraft()
        {
        }

        public void Reply()
        {
        }

        public void ReplyAll()
        {
        }

        public void Forward()
        {
        }

        /// <summary>
        /// This overload is not part of IEmailJourney, so it can be reached only through the class
        /// type.
        /// </summary>
        public void Reply(string parentMessageId, string parentSubject, string parentSender)
        {
        }

        public void RbpPanelHide()
        {
        }

        public void RbpPanelShow()
        {
        }

        public void LftPanelShow()
        {
        }

        public void LftPanelHide()
        {
        }

        public void AddLftAttachment(Guid id)
        {
        }

        public void RemoveLftAttachment(Guid id)
        {
        }
        public void RemoveAllLftAttachments()
        {
        }

        public void AddAttachment(Guid id)
        {
        }
        public void RemoveAttachment(Guid id)
        {
        }

        public void MovedToBcc()
        {
        }

        public void NewMailInspector()
        {
        }

        public void InlineResponse()
        {
        }

        public void PackageDecrypted()
        {
        }

        public void UserClosedPreviewPane()
        {
        }

        public void PermanentDecryptPressed()
        {
        }

        public void PermanentDecryptAccepted()
        {
        }

        public void PermanentDecryptCancelled()
        {
        }

        public void PolicyNoteAccepted()
        {
        }

        public void PolicyNoteDenied()
        {
        }

        public void PolicyNoteCompleted()
        {
        }

        public void UserRevokedAccess()
        {
        }

        public void UserUnrevokedAccess()
        {
        }

        public void LftPanelOpenFileDialog()
        {
        }

        public void LftRibbonOpenFileDialog()
        {
        }

        public void LftDragAndDropFile()
        {
        }

        public void RecipientAdded(string email)
        {
        }

        public void RecipientRemoved(string email)
        {
        }

        public void RecipientsResolved(long timeTaken)
        {
        }

        public void ComposeNewEmail()
        {
        }

        public void DlpCaptureTag(string tag, string value, string matches)
        {
        }

        public void DialogSuppressionState(string suppressState)
        {
        }

        public void DialogDisplayed(string message)
        {
        }

        public void DialogAccepted(string message)
        {
        }
    }
}
