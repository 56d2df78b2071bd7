/*
 * Defines the calls that report one email's journey, from composing, replying or forwarding,
 * through recipients, attachments, DLP and RBP dialogs and checks, to encryption, sending and
 * decryption. The members fall into two kinds. Event methods record a step. Setter methods supply
 * context that later events include, so callers must make the setter calls before the events that
 * read them.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    using System;
    using System.Collections.Generic;
    using Obrabex.Sdx.PackageProcessor;
    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The parameters passed to event methods are written as they are, while the setter methods
    /// only feed values into events called later.
    /// </summary>
    public interface IEmailJourney
    {
        void Subject(string subject);

        void Classification(string classification);

        void DlpDialogDisplayed(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories);

        void DlpDialogDropDownSelection(string opinionContextId, string selection);

        void DlpDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories, string userChoice);

        void DlpDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags, string answer, IEnumerable<string> dlpCategories, string userChoice);

        void DlpDialogCancel(string message, string opinionContextId, IEnumerable<string> dlpCategories);

        void DialogCancel(string message);

        void DlpDataChanged(string dataChanges);

        void AddAttachmentContext(AttachmentAnalytics attachmentAnalytics);

        void SendEmailSucceeded();

        /// <summary>
        /// In EmailJourney these six setters fill the switch context that SendEmailSucceeded,
        /// Encrypting and ScoreRulesCompleted read.
        /// </summary>
        void SetSwitchHeader(string header);

        void SetClassification(string classification);

        void SetIsEncrypted(bool isEncrypted);

        void SetPackageSize(long size);

        void SetSwitchTags(IEnumerable<string> tags);

        void SetSwitchKeyWords(IEnumerable<string> keywords);

        void SetRbpAnalytics(RbpAnalytics rbpAnalytics);

        /// <summary>
        /// Must follow SetRbpAnalytics; RbpCall and RbpCallFailed then look up the calls added
        /// here.
        /// </summary>
        void AddRbpCallContext(RbpCallAnalytics fromRbpResponse);

        void RbpCall(string opinionId);

        void RbpCallFailed();

        void SendEmailClicked();

        void SetEmailDetails(string subject, string sender);

        void AddExpandedRecipients(IList<string> recipients);

        /// <summary>
        /// Needed before Reply, ReplyAll, Forward and RecipientAdded, which read the parent
        /// details.
        /// </summary>
        void SetParentEmailDetails(MailItem item, bool withSubject, ResponseType type);

        void SetDecryptedAnalytics(IDecryptedSwitchAnalytics decryptedSwitchAnalytics);

        void DemEngineCompleted(long elapsedMilliseconds, string inSecurityLabelId, string demIdHint, string requestTag, string activeSecurityLabelId);

        void ScoreRulesCompleted(long elapsedMilliseconds);

        void Encrypting();
        void SetPackageInfo(IPackageInfo packageInfo);

        void Encrypted();
        void SaveToDraft();

        void Reply();

        void ReplyAll();

        void Forward();

        void RbpPanelHide();
        void RbpPanelShow();

        void LftPanelShow();
        void LftPanelHide();

        void AddLftAttachment(Guid id);
        void RemoveLftAttachment(Guid id);
        void RemoveAllLftAttachments();

        void AddAttachment(Guid id);
        void RemoveAttachment(Guid id);

        void MovedToBcc();

        void NewMailInspector();
        void InlineResponse();

        void PackageDecrypted();
        void UserClosedPreviewPane();

        void PermanentDecryptPressed();
        void PermanentDecryptAccepted();
        void PermanentDecryptCancelled();

        void PolicyNoteAccepted();
        void PolicyNoteDenied();
        void PolicyNoteCompleted();

        void UserRevokedAccess();
        void UserUnrevokedAccess();

        void LftPanelOpenFileDialog();
        void LftRibbonOpenFileDialog();
        void LftDragAndDropFile();

        /// <summary>
        /// Adding an address that the parent email already had is recorded as suppressed the first
        /// time rather than logged.
        /// </summary>
        void RecipientAdded(string email);
        void RecipientRemoved(string email);
        /// <summary>
        /// In EmailJourney the elapsed time is stored together with the recipients set by
        /// AddExpandedRecipients.
        /// </summary>
        void RecipientsResolved(long timeTaken);
        void RbpPanelRemoveRecipient(string email);

        void RbpPanelReplaceRecipient(string email);

        void ComposeNewEmail();
        void DlpCaptureTag(string tag, string value, string matches);
        void DialogSuppressionState(string suppressState);
        void DialogDisplayed(string message);
        void DialogAccepted(string message);
    }
}
