/*
 * Defines the messages passed over the MVVM Light messenger between a compose item and the RBP
 * panel. MailItemChangeEvent is a mutable snapshot of the item. ComposeChangeMessage wraps that
 * snapshot and forwards each IMailItemChange property to it, so receivers can treat the message as
 * the change itself. The visibility, recipient-change and move-to-Bcc messages each wrap a small
 * event with getter-only properties, keyed by a Guid. The two recipient events copy the recipients
 * they are given into a list when they are constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Interop.Outlook;
using Obrabex.Libraries.DemProcessor.Factories;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Recipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages
{
    /// <summary>Snapshot of a compose item that the wrapper sends when its content or recipients change.</summary>
    internal sealed class MailItemChangeEvent : IMailItemChange
    {
        public string ClassificationId { get; set; }
        public string DefaultClassificationId { get; set; }
        public long ClassificationSensitivity { get; set; }
        public string EmailIdentifier { get; set; }
        public string ConversationIndex { get; set; }
        public string InReplyTo { get; set; }
        public string SendingFromAddress { get; set; }
        public string SendingSenderAddress { get; set; }
        public string Subject { get; set; }
        public string MessageClass { get; set; }
        public string Body { get; set; }
        public Recipient[] Recipients { get; set; }
        public PropertyAccessor PropertyAccessor { get; set; }
        /// <summary>
        /// Wrapper and ExpansionState live only on the snapshot; ComposeChangeMessage does not
        /// forward them, so receivers reach them through Content.
        /// </summary>
        public ISdxWrapper Wrapper { get; set; }
        public RecipientExpansionState ExpansionState { get; set; }
    }

    /// <summary>The change message; it reads as the change itself (IMailItemChange), as its receivers use it.</summary>
    internal sealed class ComposeChangeMessage : GenericMessage<MailItemChangeEvent>, IMailItemChange
    {
        public ComposeChangeMessage(MailItemChangeEvent content) : base(content)
        {
        }

        /// <summary>
        /// Each property reads Content when it is called, so any change made to the snapshot later
        /// shows through the message.
        /// </summary>
        public Recipient[] Recipients => Content.Recipients;
        public string ClassificationId => Content.ClassificationId;
        public string DefaultClassificationId => Content.DefaultClassificationId;
        public long ClassificationSensitivity => Content.ClassificationSensitivity;
        public string EmailIdentifier => Content.EmailIdentifier;
        public string ConversationIndex => Content.ConversationIndex;
        public string InReplyTo => Content.InReplyTo;
        public string SendingFromAddress => Content.SendingFromAddress;
        public string SendingSenderAddress => Content.SendingSenderAddress;
        public string Subject => Content.Subject;
        public string MessageClass => Content.MessageClass;
        public string Body => Content.Body;
        public PropertyAccessor PropertyAccessor => Content.PropertyAccessor;
    }

    /// <summary>
    /// Carries a visible flag for the Guid it names; both values are fixed at construction.
    /// </summary>
    internal sealed class RbpVisibilityEvent
    {
        public RbpVisibilityEvent(Guid identifier, bool visible)
        {
            Identifier = identifier;
            Visible = visible;
        }

        public Guid Identifier { get; }
        public bool Visible { get; }
    }

    internal sealed class RbpVisibilityChangeMessage : GenericMessage<RbpVisibilityEvent>
    {
        public RbpVisibilityChangeMessage(RbpVisibilityEvent content) : base(content)
        {
        }
    }

    internal sealed class RbpRecipientChangeEvent
    {
        public RbpRecipientChangeEvent(Guid id, IEnumerable<Recipient> recipients)
        {
            Id = id;
            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the event, and a null sequence becomes an empty list, so Recipients is never null.
            Recipients = recipients?.ToList() ?? new List<Recipient>();
        }

        public Guid Id { get; }
        public List<Recipient> Recipients { get; }
    }

    /// <summary>Asks the compose pane to replace the item's recipients with the panel's list.</summary>
    internal sealed class RecipientsChangedMessage : GenericMessage<RbpRecipientChangeEvent>
    {
        public RecipientsChangedMessage(RbpRecipientChangeEvent content) : base(content)
        {
        }

        /// <summary>
        /// Where is lazy: the filter runs only when the result is enumerated, so it sees the list
        /// as it is at that point.
        /// </summary>
        public IEnumerable<Recipient> That(Func<Recipient, bool> predicate) => Content.Recipients.Where(predicate);
    }

    internal sealed class MoveAllRecipientsToBccEvent
    {
        public MoveAllRecipientsToBccEvent(Guid identifier, IEnumerable<Recipient> recipients)
        {
            Identifier = identifier;
            // Same copy and empty-list default as RbpRecipientChangeEvent.
            Recipients = recipients?.ToList() ?? new List<Recipient>();
        }

        public Guid Identifier { get; }
        public List<Recipient> Recipients { get; }
    }

    internal sealed class MoveAllRecipientsToBccMessage : GenericMessage<MoveAllRecipientsToBccEvent>
    {
        public MoveAllRecipientsToBccMessage(MoveAllRecipientsToBccEvent content) : base(content)
        {
        }

        /// <summary>
        /// Lazy in the same way as RecipientsChangedMessage.That.
        /// </summary>
        public IEnumerable<Recipient> That(Func<Recipient, bool> predicate) => Content.Recipients.Where(predicate);
    }
}
