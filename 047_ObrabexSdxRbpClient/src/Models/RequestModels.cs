using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Rbp.Client.Models
{
    [Serializable]
    public class GetOpinionRequest : IRbpSoftware
    {
        /// <summary>
        /// The client application context ID.  Optional, but required for most client types.  Often must maintain a record
        /// of these and return them with future opinion request verdicts.
        /// </summary>
        public string OpinionContextId { get; set; } = Guid.NewGuid().ToString("n");

        /// <summary>
        /// Email address of the sender, likely just the email address (when SMTP).
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// Email address of the sender, likely including display name (when SMTP).
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// When using Exchange/Graph, the unformatted display name.
        /// </summary>
        public string SenderDisplayName { get; set; }

        /// <summary>
        /// When using Exchange/Graph, the unformatted display name.
        /// </summary>
        public string FromDisplayName { get; set; }

        /// <summary>
        /// When available, adding group memberships to the context of the sender can value the accuracy of searches against 
        /// access-controlled information.
        /// </summary>
        public ICollection<MemberOfRequest> MemberOf { get; set; }

        /// <summary>
        /// Collection of recipients of the message when email groups have been fully expanded.
        /// </summary>
        public ICollection<Recipient> Recipients { get; set; } = Array.Empty<Recipient>();

        /// <summary>
        /// List of member recipients when groups are expanded as if the sender had posted the message.
        /// </summary>
        public ICollection<Recipient> Expand { get; set; }

        /// <summary>
        /// Collection of recipients of the message when email groups have not yet been expanded.
        /// </summary>
        public ICollection<Recipient> OriginalRecipients { get; set; }

        /// <summary>
        /// Message conversation identifier from folder or previous search
        /// </summary>
        public string ParentConversationIndex { get; set; }

        /// <summary>
        /// RFC5322 'Reply-To' header value if provided by the application.
        /// </summary>
        public string InReplyTo { get; set; }

        /// <summary>
        /// RFC5322 'References' header list, often joined and stored on application side.
        /// </summary>
        public ICollection<string> References { get; set; }

        /// <summary>
        /// Application 'type' of the item, i.e. 'IPM.Note', 'IPM.Appointment', etc.   Sometimes with further '.Smime' or
        /// '.OpenXmlFormats-officedocument....' suffixes.  Currently for DLP rules it only considers the value up to any
        /// first '.'.  For most applications, 'IPM.Note' represents a simple message type.
        /// </summary>
        public string MessageClass { get; set; }

        /// <summary>
        /// Plain-text body of the message when available.  (The quality of text content extraction from certain file
        /// types varies dramatically between libraries.  If an application exposes a trusted 'plain text' version required 
        /// by an application, keeping the quality as high as possible remains encouraged.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// ConversationIndex and ReplyToConversationIndex share this one field, so setting either
        /// one overwrites the other.
        /// </summary>
        private string _cindex = null;

        /// <summary>
        /// Message conversation identifier, generally not available during gateway or SMTP searches and the service will calculate its
        /// own value internally which the application can verify against 'InReplyTo' and 'References' headers for conversation threading support.
        /// </summary>
        public string ConversationIndex
        {
            get { return _cindex; }
            set { _cindex = value; }
        }

        /// <summary>
        /// Message conversation identifier, generally not available during gateway or SMTP searches and the service will calculate its
        /// own value internally which the application can verify against 'InReplyTo' and 'References' headers for conversation threading support.
        /// </summary>
        [Obsolete("Use ConversationIndex instead")]
        public string ReplyToConversationIndex
        {
            get { return _cindex; }
            set { _cindex = value; }
        }

        /// <summary>
        /// If an application knows the location of important keywords within a message an ordered list of those words may be included by the application.
        /// </summary>
        public ICollection<string> Keywords { get; set; }

        /// <summary>
        /// When available, application-assistance data locating and assisting with the detection of sensitive content in messages.
        /// </summary>
        public ICollection<Capture> Captures { get; set; }
        /// <summary>
        /// Application context of the message operation being performed.   In general, 'send' for SMTP interception and 'content' for
        /// attachment upload scanning.   See the static strings such as ContextContentScanned.  Supplied as a collection of strings, but
        /// the RBP server will currently take the first value in the collection and translate its supplied enum to similarly-named
        /// persistent state data in its data store, i.e. 'Send', 'Content', 'Expand', 'Test', 'PanelOpen', etc.
        /// </summary>
        public ICollection<string> Context { get; set; }

        /// <summary>
        /// Message Subject when available
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// When a consistent hash for the Subject is available from an application it should be supplied to the server directly.
        /// </summary>
        public string SubjectHash { get; set; }

        /// <summary>
        /// Self-reporting software supplies by applications identifying their name, version, buildno and hashes for certain
        /// key components and files for tampering detection.  The server ignores this data if the data's signature does not
        /// match correctly.
        /// </summary>
        public RbpSoftware Software { get; set; }

        public const string ContextOnSend = "send";
        public const string ContextPanelOpen = "details";
        public const string ContextContentScanned = "content";
        public const string ContextTest = "test";
        public const string ContextReply = "reply";
        public const string ContextForward = "forward";
        public const string ContextExpand = "expand";

        /// <summary>
        /// Serializers that follow the ShouldSerialize{Name} convention, such as Json.NET, skip a
        /// property when its method returns false.
        /// </summary>
        public bool ShouldSerializeKeywords() => Keywords != null;
        public bool ShouldSerializeCaptures() => Captures != null;
        public bool ShouldSerializeReferences() => References != null;
        public bool ShouldSerializeConversationIndex() => !string.IsNullOrEmpty(ConversationIndex);
        /// <summary>
        /// This is true whenever ShouldSerializeConversationIndex is, so both JSON names are
        /// written with the same value. When both arrive on read, whichever is read last wins.
        /// </summary>
        public bool ShouldSerializeReplyToConversationIndex() => !string.IsNullOrEmpty(ReplyToConversationIndex);
        public bool ShouldSerializeParentConversationIndex() => !string.IsNullOrEmpty(ParentConversationIndex);
        public bool ShouldSerializeInReplyTo() => !string.IsNullOrEmpty(InReplyTo);
        public bool ShouldSerializeSender() => !string.IsNullOrEmpty(Sender);
        /// <summary>
        /// Recipients is left out when empty as well as when null. Expand, MemberOf and
        /// OriginalRecipients are left out only when null, so an empty list of those is still sent.
        /// </summary>
        public bool ShouldSerializeRecipients() => Recipients?.Count > 0;
        public bool ShouldSerializeExpand() => Expand != null;
        public bool ShouldSerializeMemberOf() => MemberOf != null;
        public bool ShouldSerializeOriginalRecipients() => OriginalRecipients != null;
        public bool ShouldSerializeFrom() => !string.IsNullOrEmpty(From);
        public bool ShouldSerializeSoftware() => Software != null;
        public bool ShouldSerializeContext() => Context != null;
        /// <summary>
        /// Subject, Body, SubjectHash and MessageClass are left out only when null, so an empty
        /// string is still sent. Sender, From and the display names are left out when empty too.
        /// </summary>
        public bool ShouldSerializeSubject() => Subject != null;
        public bool ShouldSerializeBody() => Body != null;
        public bool ShouldSerializeSubjectHash() => SubjectHash != null;
        public bool ShouldSerializeMessageClass() => MessageClass != null;
        public bool ShouldSerializeFromDisplayName() => !string.IsNullOrEmpty(FromDisplayName);
        public bool ShouldSerializeSenderDisplayName() => !string.IsNullOrEmpty(SenderDisplayName);

        /// <summary>
        /// This is never null by default and has no ShouldSerialize method, so a Classification is
        /// always sent with an opinion request.
        /// </summary>
        public Classification Classification { get; set; } = new Classification();
    }

    /// <summary>
    /// These are counters for an ingest job. For example, Total 10, Filtered 2, Sent 7 and Errors 1
    /// give "T:10;F:2;S:7;E:1".
    /// </summary>
    public class IngestStateStats
    {
        public long Total;
        public long Filtered;
        public long Sent;
        public long Errors;

        public override string ToString()
        {
            return string.Format("T:{0};F:{1};S:{2};E:{3}", Total, Filtered, Sent, Errors);
        }
    }

    public class IngestJobDefinition
    {
        /// <summary>
        /// This value marks a date as unset. Because its year is 2199, it also fails the
        /// before-2100 checks below.
        /// </summary>
        public static readonly DateTime DefaultDate = new DateTime(2199, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DateTime? CreatedAtUtc { get; set; }
        public DateTime HistoricalToUtc { get; set; } = DefaultDate;
        public DateTime HistoricalFromUtc { get; set; } = DefaultDate;
        public DateTime CurrentFromUtc { get; set; } = DefaultDate;
        public bool SentOnly { get; set; } = true;
        public bool EmailOnly { get; set; } = true;
        public bool RunDlp { get; set; } = true;
        public bool Calendar { get; set; } = false;
        public bool SendBody { get; set; } = false;
        public bool IgnoreJunkItems { get; set; } = false;
        public bool IgnoreDeletedItems { get; set; } = false;

        /// <summary>
        /// A current start date is only in effect when it is set and its year falls between 1991
        /// and 2099.
        /// </summary>
        public bool IsCurrentEnabled
        {
            get { return CurrentFromUtc != DefaultDate && CurrentFromUtc.Year > 1990 && CurrentFromUtc.Year < 2100; }
        }
        public bool IsHistoricalEnabled
        {
            get
            {
                // The historical range needs both ends set, a start after 1990, an end before
                // 2100, and a start strictly before the end. Equal dates disable it.
                return HistoricalFromUtc != DefaultDate && HistoricalToUtc != DefaultDate
                                                        && HistoricalFromUtc.Year > 1990 && HistoricalToUtc.Year < 2100
                                                        && HistoricalFromUtc < HistoricalToUtc;
            }
        }

        public override string ToString()
        {
            // With the defaults this gives "(SentOnly,EmailOnly,RunDlp)". The EmailOnly branch
            // always appends something, so the parentheses are never empty. IgnoreJunkItems and
            // IgnoreDeletedItems are not shown.
            string txt = "(";
            if (SentOnly)
                txt += "SentOnly,";
            if (!EmailOnly)
                txt += "AllMessages,";
            else
            {
                // Calendar is reported only when EmailOnly is true.
                if (Calendar)
                    txt += "EmailAndCalendar,";
                else
                    txt += "EmailOnly,";
            }
            if (RunDlp)
                txt += "RunDlp,";
            if (SendBody)
                txt += "SendBody,";
            if (IsCurrentEnabled)
                txt += $"Current: {CurrentFromUtc:yyyy-MM-ddTHH:mm:ssK},";
            if (IsHistoricalEnabled)
                txt += $"Historical: {HistoricalFromUtc:yyyy-MM-ddTHH:mm:ssK} .. {HistoricalToUtc:yyyy-MM-ddTHH:mm:ssK},";
            txt = txt.TrimEnd(',') + ")";
            return txt;
        }

        /// <summary>
        /// The two derived flags are kept out of the JSON so that only the input dates are sent.
        /// </summary>
        public bool ShouldSerializeIsCurrentEnabled() => false;
        public bool ShouldSerializeIsHistoricalEnabled() => false;
        /// <summary>
        /// An unset date and the sentinel date are both left out.
        /// </summary>
        public bool ShouldSerializeCreatedAtUtc() => CreatedAtUtc != DefaultDate && CreatedAtUtc != null;
        public bool ShouldSerializeHistoricalToUtc() => HistoricalToUtc != DefaultDate;
        public bool ShouldSerializeHistoricalFromUtc() => HistoricalFromUtc != DefaultDate;
        public bool ShouldSerializeCurrentFromUtc() => CurrentFromUtc != DefaultDate;
        /// <summary>
        /// Each flag is written only when it differs from its default, for example SentOnly only
        /// when false. A missing field therefore means the default, and changing a default here
        /// changes how omitted fields are read.
        /// </summary>
        public bool ShouldSerializeSentOnly() => !SentOnly;
        public bool ShouldSerializeEmailOnly() => !EmailOnly;
        public bool ShouldSerializeCalendar() => Calendar;
        public bool ShouldSerializeSendBody() => SendBody;
        public bool ShouldSerializeIgnoreDeletedItems() => IgnoreDeletedItems;
        public bool ShouldSerializeIgnoreJunkItems() => IgnoreJunkItems;
        public bool ShouldSerializeRunDlp() => !RunDlp;
    }

    /// <summary>
    /// This carries the details of a message reported to the service. Optional fields are left out
    /// of the JSON when null, and for most strings also when empty.
    /// </summary>
    [Serializable]
    public class PutMessageInformation : IRbpSoftware
    {
        /// <summary>
        /// Reuse of the Opinion Context ID is uncommon but useful in cases where email processing from Exchange cannot communicate the desired
        /// Sender of the information for Encrypt/Decrypt intent rules.
        /// </summary>
        public string OpinionContextId { get; set; }
        public string Sender { get; set; }
        public string From { get; set; }
        public string SenderDisplayName { get; set; }
        public string FromDisplayName { get; set; }
        public string SentBy { get; set; }
        public string Mailbox { get; set; }
        /// <summary>
        /// When set, determines the string used to summarize the action for the message outcome.
        /// </summary>
        public bool? IsSent { get; set; }
        public string Subject { get; set; }
        public string SubjectHash { get; set; }
        public ICollection<Recipient> Recipients { get; set; }
        public ICollection<Recipient> OriginalRecipients { get; set; }
        public Classification Classification { get; set; }
        public ICollection<string> Keywords { get; set; }
        public ICollection<Capture> Captures { get; set; }

        public ICollection<string> Tags { get; set; } = null;
        /// <summary>
        /// Date has no ShouldSerialize method, so it is always written, as DateTime.MinValue if
        /// never set.
        /// </summary>
        public DateTime Date { get; set; }
        public string ParentConversationIndex { get; set; }
        public string ConversationIndex { get; set; }
        public string UniqueMessageHash { get; set; }
        public string MessageId { get; set; }
        public string InReplyTo { get; set; }
        public ICollection<string> References { get; set; }
        /// <summary>
        /// Encrypted stays null unless known, and null leaves it out of the JSON, which keeps it
        /// apart from an explicit false.
        /// </summary>
        public bool? Encrypted { get; set; } = null;
        public ICollection<string> OpinionIds { get; set; }
        public string MessageClass { get; set; } = null;
        public string Body { get; set; }
        public string Source { get; set; }
        public RbpSoftware Software { get; set; }

        public PutMessageInformation()
        {}

        /// <summary>
        /// A null argument leaves a default instance. Collections, Classification and Software are
        /// copied by reference, so changes to them show through both objects.
        /// </summary>
        public PutMessageInformation(PutMessageInformation evt)
        {
            if (evt == null)
                return;

            OpinionContextId = evt.OpinionContextId;
            Sender = evt.Sender;
            Mailbox = evt.Mailbox;
            From = evt.From;
            FromDisplayName = evt.FromDisplayName;
            SenderDisplayName = evt.SenderDisplayName;
            SentBy = evt.SentBy;
            Mailbox = evt.Mailbox;
            Subject = evt.Subject;
            SubjectHash = evt.SubjectHash;
            Body = evt.Body;
            Recipients = evt.Recipients;
            OriginalRecipients = evt.OriginalRecipients;
            Classification = evt.Classification;
            Keywords = evt.Keywords;
            Captures = evt.Captures;
            Tags = evt.Tags;
            Date = evt.Date;
            ParentConversationIndex = evt.ParentConversationIndex;
            ConversationIndex = evt.ConversationIndex;
            UniqueMessageHash = evt.UniqueMessageHash;
            MessageId = evt.MessageId;
            InReplyTo = evt.InReplyTo;
            References = evt.References;
            Encrypted = evt.Encrypted;
            OpinionIds = evt.OpinionIds;
            Source = evt.Source;
            MessageClass = evt.MessageClass;
            Software = evt.Software;
            IsSent = evt.IsSent;
        }

        public void RemoveSensitiveCaptures()
        {
            if (Captures != null)
            {
                foreach (Capture capture in Captures)
                {
                    // The prefix test is ordinal and case-sensitive. A capture with a null
                    // Category is left untouched.
                    if (capture.Category?.StartsWith("#@_", StringComparison.Ordinal) == true)
                    {
                        if (capture.Matches != null)
                            capture.Matches = capture.Matches.Select(m => string.IsNullOrEmpty(m) ? m : m.Substring(0, Math.Max(m.IndexOf('@'), 0))).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// These are the values used for Source.
        /// </summary>
        public static class MessageSource
        {
            public static string Outlook => "outlook";
            public static string Pst => "pst";
            public static string Log => "log";
            public static string Csv => "csv";
            public static string Graph => "graph";
            public static string Vault => "vault";
            public static string Smtp => "smtp";
            public static string Moderation => "moderation";
            public static string Journal => "journal";
        }

        public bool ShouldSerializeIsSent() => IsSent != null;
        public bool ShouldSerializeSource() => Source != null;
        public bool ShouldSerializeOriginalRecipients() => OriginalRecipients != null;
        /// <summary>
        /// Unlike GetOpinionRequest, an empty References list is left out here, not only a null
        /// one.
        /// </summary>
        public bool ShouldSerializeReferences() => References?.Count > 0;
        public bool ShouldSerializeConversationIndex() => !string.IsNullOrEmpty(ConversationIndex);
        public bool ShouldSerializeParentConversationIndex() => !string.IsNullOrEmpty(ParentConversationIndex);
        public bool ShouldSerializeFrom() => !string.IsNullOrEmpty(From);
        public bool ShouldSerializeSender() => !string.IsNullOrEmpty(Sender);
        public bool ShouldSerializeFromDisplayName() => !string.IsNullOrEmpty(FromDisplayName);
        public bool ShouldSerializeSenderDisplayName() => !string.IsNullOrEmpty(SenderDisplayName);
        public bool ShouldSerializeSentBy() => !string.IsNullOrEmpty(SentBy);
        public bool ShouldSerializeMailbox() => !string.IsNullOrEmpty(Mailbox);
        public bool ShouldSerializeOpinionIds() => OpinionIds != null;
        public bool ShouldSerializeInReplyTo() => !string.IsNullOrEmpty(InReplyTo);
        public bool ShouldSerializeMessageId() => !string.IsNullOrEmpty(MessageId);
        public bool ShouldSerializeOpinionContextId() => !string.IsNullOrEmpty(OpinionContextId);
        public bool ShouldSerializeKeywords() => Keywords != null;
        public bool ShouldSerializeCaptures() => Captures != null;
        public bool ShouldSerializeSubject() => Subject != null;
        public bool ShouldSerializeBody() => Body != null;
        public bool ShouldSerializeSubjectHash() => SubjectHash != null;
        public bool ShouldSerializeEncrypted() => Encrypted != null;
        public bool ShouldSerializeSoftware() => Software != null;
        /// <summary>
        /// Classification has no default here, so it is sent only when assigned, unlike in
        /// GetOpinionRequest.
        /// </summary>
        public bool ShouldSerializeClassification() => Classification != null;
        public bool ShouldSerializeMessageClass() => MessageClass != null;
        public bool ShouldSerializeTags() => Tags != null;

    }
}
