/*
 * Contract for every per-email analytic event in a journey, one method per AnalyticJourneyId entry
 * where names line up. Event methods record something the user or Outlook did. Set and Add methods
 * take in context, such as switch package data, RBP calls, attachments, expanded recipients and
 * parent email details, that IJourneyContext holds. Several inputs match slots of later events,
 * for example the Set values that SendEmailSucceeded's format lists, so context is expected to be
 * supplied before the event that reports it. DialogAnalytics reaches this interface through
 * AnalyticsContext.SessionEntry().
 */
using System;
using System.Collections.Generic;
using Obrabex.Sdx.PackageProcessor;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal interface IEmailJourney
    {
        #region **Email Events**

        void Subject(string subject);

        void Classification(string classification);

        void RbpPanelRemoveRecipient(string email);

        void RbpPanelReplaceRecipient(string email);

        /// <summary>
        /// The message comes before the opinion context id here, the reverse of the trace format
        /// slot order.
        /// </summary>
        void DlpDialogDisplayed(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories);

        void DlpDialogDropDownSelection(string opinionContextId, string selection);

        void DlpDialogAccepted(string message, string opinionContextId, IEnumerable<string> tags, IEnumerable<string> dlpCategories,
            string userChoice);

        void DlpDialogAcceptedWithAnswer(string message, string opinionContextId, IEnumerable<string> tags, string answer,
            IEnumerable<string> dlpCategories, string userChoice);

        /// <summary>
        /// Named DlpDialogCancel, while the event id is DlpDialogCancelled; IDialogAnalytics calls
        /// this method as UserPolicyDialogCancelled.
        /// </summary>
        void DlpDialogCancel(string message, string opinionContextId, IEnumerable<string> dlpCategories);

        void ComposeNewEmail();

        void NewMailInspector();

        void SaveToDraft();

        void Reply();

        void ReplyAll();

        void Forward();

        void RbpPanelHide();

        void RbpPanelShow();

        void LftPanelShow();

        void LftPanelHide();

        /// <summary>
        /// LFT and regular attachments are reported through separate methods keyed by Guid. Their
        /// event formats also carry filename and size, which the Guid alone does not supply.
        /// </summary>
        void AddLftAttachment(Guid id);

        void RemoveLftAttachment(Guid id);

        void RemoveAllLftAttachments();

        void AddAttachment(Guid id);

        void RemoveAttachment(Guid id);

        void MovedToBcc();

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

        void RecipientAdded(string email);

        void RecipientRemoved(string email);

        /// <summary>
        /// Only the elapsed time is passed in; the Recipients slot of the event has to come from
        /// AddExpandedRecipients.
        /// </summary>
        void RecipientsResolved(long elapsed);

        void DlpCaptureTag(string tag, string value, string matches);

        void DialogSuppressionState(string suppressState);

        void DialogDisplayed(string message);

        void DialogAccepted(string message);

        void DialogCancel(string message);

        void DlpDataChanged(string dataChanges);

        #endregion

        #region **Outlook Events**

        /// <summary>
        /// Supplies attachment details, which IJourneyContext.Attachments keeps as a list.
        /// </summary>
        void AddAttachmentContext(AttachmentAnalytics attachmentAnalytics);

        void SendEmailSucceeded();

        void SetSwitchHeader(string header);

        void SetClassification(string classification);

        void SetIsEncrypted(bool isEncrypted);

        void SetPackageSize(long size);

        void SetSwitchTags(IEnumerable<string> tags);

        void SetSwitchKeyWords(IEnumerable<string> keywords);

        /// <summary>
        /// Matches IJourneyContext.SetRbpAnalytics, which in JourneyContext keeps only the first
        /// non-null value.
        /// </summary>
        void SetRbpAnalytics(RbpAnalytics rbpAnalytics);

        void AddRbpCallContext(RbpCallAnalytics fromRbpResponse);

        void RbpCall(string opinionId);

        void RbpCallFailed();

        void SendEmailClicked();

        void SetEmailDetails(string subject, string sender);

        void AddExpandedRecipients(IList<string> recipients);

        /// <summary>
        /// Same parameters as IJourneyContext.CreateParentEmailDetails; withSubject decides whether
        /// the parent subject is recorded.
        /// </summary>
        void SetParentEmailDetails(MailItem item, bool withSubject, ResponseType type);

        void SetDecryptedAnalytics(IDecryptedSwitchAnalytics decryptedSwitchAnalytics);

        #endregion

        /// <summary>
        /// Takes the input and active security label ids, which fill the input and output
        /// classification slots of DemEngineCompleted.
        /// </summary>
        void DemEngineCompleted(long elapsedMilliseconds, string inSecurityLabelId, string demIdHint, string requestTag, string activeSecurityLabelId);

        void ScoreRulesCompleted(long elapsedMilliseconds);

        void Encrypting();

        /// <summary>
        /// IPackageInfo is the same type that ISwitchAnalytics.SetPackageInfo reads tags and the
        /// security label from.
        /// </summary>
        void SetPackageInfo(IPackageInfo packageInfo);

        void Encrypted();

        /// <summary>
        /// Marks the start and end of the journey of the item a window shows (see the analytics contexts).
        /// </summary>
        void EmailJourneyStarted();

        /// <summary>
        /// Paired with EmailJourneyStarted.
        /// </summary>
        void EmailJourneyEnded();
    }
}
