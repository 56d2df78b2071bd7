/*
 * Holds the mail data gathered for V2 ingestion as plain mutable objects. IngestedMail is a
 * property bag whose sender, recipient and classification parts are the small types below it.
 * Those parts take their values in their constructors and cannot be changed afterwards, apart from
 * a recipient's Ex. Nothing here checks its input, and constructors only assign references, so the
 * collections held are the caller's own instances.
 */
namespace Obrabex.Libraries.Ingestion.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>One mail read for V2 ingestion, as RbpServerProviderV2 turns it into a message record.</summary>
    public sealed class IngestedMail
    {
        public string ConversationIndex { get; set; }
        public string MessageId { get; set; }
        public DateTime SentUtc { get; set; }
        /// <summary>
        /// From and Sender, and their display names, are four independent properties, so a display
        /// name can be set with or without a recipient object.
        /// </summary>
        public IngestedRecipient From { get; set; }
        public string FromDisplayName { get; set; }
        public IngestedRecipient Sender { get; set; }
        public string SenderDisplayName { get; set; }
        public RecipientTo Recipients { get; set; }
        public string Subject { get; set; }
        public IngestedClassification Classification { get; set; }
        public IEnumerable<string> Tags { get; set; }
        public ICollection<string> OpinionIds { get; set; }
        public string OpinionContextId { get; set; }
        public string SerializedMatches { get; set; }
        public string InReplyTo { get; set; }
        public ICollection<string> References { get; set; }
        public ICollection<string> Keywords { get; set; }
        /// <summary>
        /// Null on these flags means the value was not set, which is distinct from false.
        /// </summary>
        public bool? IsEncrypted { get; set; }
        public bool? IsSent { get; set; }
        public string Source { get; set; }
        public string MessageClass { get; set; }
        public string Body { get; set; }
    }

    public sealed class IngestedRecipient
    {
        public IngestedRecipient(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>
        /// Ex is the only settable member of a recipient, so it can be filled in after
        /// construction.
        /// </summary>
        public string Ex { get; set; }
    }

    /// <summary>
    /// Each of the three sequences is stored as passed, so a null or lazily evaluated sequence
    /// reaches readers unchanged.
    /// </summary>
    public sealed class RecipientTo
    {
        public RecipientTo(IEnumerable<IngestedRecipient> to, IEnumerable<IngestedRecipient> cc, IEnumerable<IngestedRecipient> bcc)
        {
            To = to;
            Cc = cc;
            Bcc = bcc;
        }

        public IEnumerable<IngestedRecipient> To { get; }

        public IEnumerable<IngestedRecipient> Cc { get; }

        public IEnumerable<IngestedRecipient> Bcc { get; }
    }

    public sealed class IngestedClassification
    {
        /// <summary>
        /// Sensitivity is kept as a plain int with no range check.
        /// </summary>
        public IngestedClassification(string defaultLabelId, string selectedLabelId, int sensitivity)
        {
            DefaultLabelId = defaultLabelId;
            SelectedLabelId = selectedLabelId;
            Sensitivity = sensitivity;
        }

        public string DefaultLabelId { get; }

        public string SelectedLabelId { get; }

        public int Sensitivity { get; }
    }
}
