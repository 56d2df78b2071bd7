/*
 * Numeric identifiers for every analytic event, each marked with a trace format string. In every
 * entry here the trailing integer equals the number of placeholders counted from {0}, and the
 * first slot, [{0}], comes before the event text. Values are grouped by area: 50000–50032 email
 * journey, 50100–50110 DLP and scoring, 50200–50201 authentication buttons, 50300–50307 LFT panel
 * and attachments, 50400–50406 RBP. OutlookJourney passes these members to IAnalyticsStore.Store
 * together with a session id and a Category.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Analytic.Id
{
    public enum AnalyticJourneyId
    {
        /// <summary>
        /// Adding a slot to any format means raising its trailing count to match. For example,
        /// Subject has {0} and {1}, so its count is 2.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Subject Subject: [{1}]", 2)]
        Subject = 50000,

        /// <summary>
        /// Reply, ReplyAll and Forward share the same three parent fields, which match what
        /// IJourneyContext.CreateParentEmailDetails collects from the parent item.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Reply ParentInternetMessageId: [{1}] ParentSubject: [{2}] ParentSender: [{3}]", 4)]
        Reply = 50001,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Reply All ParentInternetMessageId: [{1}] ParentSubject: [{2}] ParentSender: [{3}]", 4)]
        ReplyAll = 50002,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Forward ParentInternetMessageId: [{1}] ParentSubject: [{2}] ParentSender: [{3}]", 4)]
        Forward = 50003,

        /// <summary>
        /// Six slots: the leading [{0}] followed by subject, sender, recipients, attachments and
        /// opinion context id.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Send Clicked Subject: [{1}] Sender: [{2}] Recipients: [{3}] Attachments: [{4}] OpinionContextId: [{5}]", 6)]
        SendEmailClicked = 50004,

        /// <summary>
        /// Eight slots, covering the encryption flag, package size, tags, keywords, classification
        /// and switch header held by ISwitchAnalytics, plus the opinion context id.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Send Succeeded IsEncrypted: [{1}] FileSize: [{2}] Tags: [{3}] Keywords: [{4}] Classification: [{5}] SwitchHeader: [{6}] OpinionContextId: [{7}]", 8)]
        SendEmailSucceeded = 50005,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Classification Change Classification: [{1}]", 2)]
        Classification = 50006,

        [TraceEventFormat(TraceEventType.Information, "[{0}] New Mail Inspector", 1)]
        NewMailInspector = 50007,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Inline Response", 1)]
        InlineResponse = 50008,

        /// <summary>
        /// Slots {1} to {4} correspond to the InternetMessageId, MediaLabel, MediaId and
        /// SenderAddress properties of IDecryptedSwitchAnalytics.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Package Decrypted InternetMessageId: [{1}] MediaLabel: [{2}] MediaId: [{3}] Sender: [{4}]", 5)]
        PackageDecrypted = 50009,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Saved To Draft", 1)]
        SaveToDraft = 50010,

        [TraceEventFormat(TraceEventType.Information, "[{0}] User closed preview pane", 1)]
        UserClosedPreviewPane = 50011,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Permanent Decrypt Pressed", 1)]
        PermanentDecryptPressed = 50012,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Permanent Decrypt Accepted", 1)]
        PermanentDecryptAccepted = 50013,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Permanent Decrypt Cancelled", 1)]
        PermanentDecryptCancelled = 50014,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Policy Note accepted", 1)]
        PolicyNoteAccepted = 50015,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Policy Note denied", 1)]
        PolicyNoteDenied = 50016,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Policy Note Completed", 1)]
        PolicyNoteCompleted = 50017,

        [TraceEventFormat(TraceEventType.Information, "[{0}] User Revoked Access", 1)]
        UserRevokedAccess = 50018,

        [TraceEventFormat(TraceEventType.Information, "[{0}] User Unrevoked Access", 1)]
        UserUnrevokedAccess = 50019,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Add Recipient Email: [{1}]", 2)]
        RecipientAdded = 50020,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Remove Recipient Email: [{1}]", 2)]
        RecipientRemoved = 50021,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Compose New Email", 1)]
        ComposeNewEmail = 50022,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dialog Cancelled Message: [{1}]", 2)]
        DialogCancelled = 50023,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dialog Displayed Message: [{1}]", 2)]
        DialogDisplayed = 50024,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dialog Accepted Message: [{1}]", 2)]
        DialogAccepted = 50025,

        /// <summary>
        /// Elapsed comes first, then the recipients. This matches IEmailJourney.RecipientsResolved,
        /// which takes only the elapsed time.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Expanded Recipients Elapsed: [{1}] Recipients: [{2}]",3 )]
        RecipientsResolved = 50026,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Add Attachment AttachmentId: [{1}] Filename: [{2}] FileSize: [{3}]", 4)]
        AddAttachment = 50027,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Remove Attachment AttachmentId: [{1}] Filename: [{2}]", 3)]
        RemoveAttachment = 50028,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Encrypting Email Classification: [{1}] Tags: [{2}]", 3)]
        Encrypting = 50029,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Encrypted Email", 1)]
        Encrypted = 50030,

        /// <summary>
        /// Journey start and end events carry no data beyond the leading slot.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Email Journey Started", 1)]
        EmailJourneyStarted = 50031,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Email Journey Ended", 1)]
        EmailJourneyEnded = 50032,

        /// <summary>
        /// The only entry with a LengthLimit; captured match text can be long and is capped at
        /// 1024.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Captured Match Match: [{1}]", 2, LengthLimit = 1024)]
        DlpCapture = 50100,

        /// <summary>
        /// The slot order places the opinion context id before the message, which is the reverse of
        /// the parameter order in IEmailJourney.DlpDialogDisplayed. Anything that fills these slots
        /// has to follow the slot order.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Dialog Displayed OpinionContextID: [{1}] Message: [{2}] Tags: [{3}] DlpCategory: [{4}]", 5)]
        DlpDialogDisplayed = 50101,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Dialog Accepted OpinionContextID: [{1}] Message: [{2}] Tags: [{3}] DlpCategory: [{4}] UserChoice: [{5}]", 6)]
        DlpDialogAccepted = 50102,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Dialog Cancelled OpinionContextID: [{1}] Message: [{2}] DlpCategory: [{3}]", 4)]
        DlpDialogCancelled = 50103,

        [TraceEventFormat(TraceEventType.Information, "[{0}] RBP Tag Tag: [{1}] Value: [{2}] Matches: [{3}]", 4)]
        DlpCaptureTag = 50104,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dialog Suppression State Value: [{1}]", 2)]
        DialogSuppressionState = 50105,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Dialog Dropdown Selection  OpinionContextID: [{1}] Selection: [{2}]", 3)]
        DlpDialogDropDownSelection = 50106,

        /// <summary>
        /// Uses the same opening text as DlpDialogAccepted but inserts Answer at {4}, which moves
        /// DlpCategory to {5} and UserChoice to {6}.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Dialog Accepted OpinionContextID: [{1}] Message: [{2}] Tags: [{3}] Answer: [{4}] DlpCategory: [{5}] UserChoice: [{6}]", 7)]
        DlpDialogAcceptedWithAnswer = 50107,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Dlp Data Changed DlpChanges: [{1}]", 2)]
        DlpDataChanged = 50108,

        /// <summary>
        /// Records both the input and the output classification, together with the hint and request
        /// tag passed to IEmailJourney.DemEngineCompleted.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] DEM Engine Completed Elapsed: [{1}] Input Classification: [{2}] DemIdHint: [{3}] RequestTag: [{4}] Output Classification: [{5}]", 6)]
        DemEngineCompleted = 50109,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Score Rules Completed Elapsed: [{1}] Keywords: [{2}]", 3)]
        ScoreRulesCompleted = 50110,

        /// <summary>
        /// Authentication button events, stored by OutlookJourney under Category.Outlook.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Authentication Button in Ribbon Pressed", 1)]
        AuthenticationButtonInRibbonPressed = 50200,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Authentication Button in Backstage Pressed", 1)]
        AuthenticationButtonInBackstagePressed = 50201,

        /// <summary>
        /// The LFT panel events use the same "Panel Show" and "Panel Hide" text as the RBP panel
        /// events at 50400, so only the numeric value tells the two apart.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Show", 1)]
        LftPanelShow = 50300,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Hide", 1)]
        LftPanelHide = 50301,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Add LFT Attachment AttachmentId: [{1}] Filename: [{2}] FileSize: [{3}]", 4)]
        LftAddAttachment = 50302,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Remove LFT Attachment AttachmentId: [{1}] Filename: [{2}]", 3)]
        LftRemoveAttachment = 50303,

        /// <summary>
        /// Singular member name. The plural name declared at the end of the enum is an alias for
        /// this same value.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Remove All Attachments Attachments: [{1}]", 2)]
        LftRemoveAllAttachment = 50304,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Open File Dialog", 1)]
        LftPanelOpenFileDialog = 50305,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Ribbon Open File Dialog", 1)]
        LftRibbonOpenFileDialog = 50306,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Drag And Drop File", 1)]
        LftDragAndDropFile = 50307,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Show", 1)]
        RbpPanelShow = 50400,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Hide", 1)]
        RbpPanelHide = 50401,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Moved to BCC", 1)]
        MovedToBcc = 50402,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Remove Recipient Email: [{1}]", 2)]
        RbpPanelRemoveRecipient = 50403,

        [TraceEventFormat(TraceEventType.Information, "[{0}] Panel Replace Recipient Email: [{1}]", 2)]
        RbpPanelReplaceRecipient = 50404,

        /// <summary>
        /// Records a successful opinion call with its opinion id, elapsed time and tags.
        /// RbpCallSucceeded is an alias for this value.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Rbp Call OpinionContextId: [{1}] OpinionId: [{2}] Elapsed: [{3}] Tags: [{4}]", 5)]
        RbpCall = 50405,

        /// <summary>
        /// The failure entry has no opinion id slot; ErrorDetails takes its place after the elapsed
        /// time.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "[{0}] Rbp Call Failed OpinionContextId: [{1}] Elapsed: [{2}] ErrorDetails: [{3}]", 4)]
        RbpCallFailed = 50406,

        // Names the analytic layer stores under.
        LftRemoveAllAttachments = LftRemoveAllAttachment,
        /// <summary>
        /// An alias has the same numeric value as its target, so both names compare equal. A switch
        /// that lists both names as separate cases will not compile, and converting the value back
        /// to a name may produce either one.
        /// </summary>
        RbpCallSucceeded = RbpCall
    }
}
