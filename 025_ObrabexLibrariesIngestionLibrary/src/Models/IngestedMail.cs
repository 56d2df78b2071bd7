/*
 * Holds one ingested mail as an immutable record built in a single constructor call. It derives
 * from IngestableMail, so the id and send time fill the base class's protected setters.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Libraries.IngestionLibrary.Models
{
    public sealed class IngestedMail : IngestableMail
    {
        public string ConversationIndex { get; }
        public string EmailIdentifier { get; }
        public IngestedRecipient Sender { get; }
        public RecipientTo Recipients { get; }
        public string Subject { get; }
        public bool IsSwitch { get; }
        public List<string> OpinionIds { get; }
        public string OpinionContextId { get; }
        public string SerializedMatches { get; }
        public string InReplyTo { get; }
        public string[] References { get; }

        /// <summary>
        /// Every value is taken as given, with no null checks. The list and the array are kept as
        /// the caller's instances, so later changes to them show through this object.
        /// </summary>
        public IngestedMail(string conversationIndex, string messageId, string emailIdentifier, DateTime sentUtc,
            IngestedRecipient sender, RecipientTo recipients, string subject, bool isSwitch, List<string> opinionIds,
            string opinionContextId, string serializedMatches, string inReplyTo, string[] references)
        {
            ConversationIndex = conversationIndex;
            MessageId = messageId;
            EmailIdentifier = emailIdentifier;
            SentUtc = sentUtc;
            Sender = sender;
            Recipients = recipients;
            Subject = subject;
            IsSwitch = isSwitch;
            OpinionIds = opinionIds;
            OpinionContextId = opinionContextId;
            SerializedMatches = serializedMatches;
            InReplyTo = inReplyTo;
            References = references;
        }
    }
}
