using System;
using System.ComponentModel;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    /// <summary>
    /// Wraps a mail item and raises PropertyChanged so bound view models can follow header and body
    /// changes.
    /// </summary>
    internal interface ISdxItemWrapper : ISdxWrapper, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets an object for manipulating the recipients of this item.
        /// </summary>
        Recipients Recipients { get; }

        /// <summary>
        /// Gets or sets a list of display names for recipients, separated by semicolons.
        /// </summary>
        string ToRecipients { get; set; }

        /// <summary>
        /// Gets or sets a list of display names for recipients, separated by semicolons.
        /// </summary>
        string CcRecipients { get; set; }

        /// <summary>
        /// Gets or sets a list of display names for recipients, separated by semicolons.
        /// </summary>
        string BccRecipients { get; set; }

        /// <summary>
        /// Gets or sets the subject for this item.
        /// </summary>
        string Subject { get; set; }

        /// <summary>
        /// Gets or sets the HTML body text for the item.
        /// </summary>
        string HtmlBody { get; set; }

        /// <summary>
        /// Gets or sets the body text for the item.
        /// </summary>
        string Body { get; set; }

        /// <summary>
        /// Gets or sets the email body format for the Microsoft Outlook item.
        /// </summary>
        OlBodyFormat BodyFormat { get; set; }

        /// <summary>
        /// Gets the size in bytes for the item.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Gets the entry ID for the item.
        /// </summary>
        string EntryId { get; }

        /// <summary>
        /// Gets or sets the names of categories to be grouped with the item.
        /// </summary>
        string Categories { get; set; }

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        object Parent { get; }

        /// <summary>
        /// Gets a value indicating whether the item has been sent.
        /// </summary>
        bool IsSent { get; }

        /// <summary>
        /// Gets a value indicating whether the item is a reply.
        /// </summary>
        bool IsReply { get; }

        /// <summary>
        /// Whether the current item is inline response.
        /// </summary>
        bool IsInlineRepsonse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sender of the item requests a read receipt.
        /// </summary>
        bool ReadReceiptRequested { get; set; }

        /// <summary>
        /// Gets or sets the value of the Importance item property.
        /// </summary>
        OlImportance Importance { get; set; }

        /// <summary>
        /// Gets or sets the ClassificationId security header value
        /// </summary>
        string ClassificationId { get; set; }

        /// <summary>
        /// Gets or sets NotBeforeUtc header value
        /// </summary>
        DateTime? NotBeforeUtc { get; set; }

        /// <summary>
        /// Gets or sets NotAfterUtc header value
        /// </summary>
        DateTime? NotAfterUtc { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a switch attachment.
        /// </summary>
        bool HasSwitchAttachment { get; }

        /// <summary>
        /// Gets or sets whether switch is disabled for item.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [switch disabled for item]; otherwise, <c>false</c>.
        /// </value>
        bool SwitchDisabledForItem { get; set; }

        /// <summary>
        /// Gets or sets the decrypted switch message.
        /// </summary>
        /// <value>
        /// The decrypted switch message.
        /// </value>
        DecryptedSwitchMessage DecryptedSwitchMessage { get; set; }

        /// <summary>
        /// Gets or sets the encrypted switch message.
        /// </summary>
        /// <value>
        /// The encrypted switch message.
        /// </value>
        EncryptedSwitchMessage EncryptedSwitchMessage { get; set; }

        /// <summary>
        /// Gets or sets the draft switch message.
        /// </summary>
        /// <value>
        /// The draft switch message.
        /// </value>
        DraftSwitchMessge DraftSwitchMessge { get; set; }

        /// <summary>
        /// The account used to send. It can be changed before Send.
        /// </summary>
        Account SendUsingAccount { get; set; }

        /// <summary>
        /// The raw MAPI object, for property access that the interop model does not expose.
        /// </summary>
        object MapiInterface { get; }

        SdxPreviewViewModel PreviewViewModel { get; }

        AttachmentsViewModel AttachmentsViewModel { get; }

        IRiskBasedProtectionViewModel RiskBasedProtectionViewModel { get; }

        /// <summary>
        /// Opening and Sending pass CancelEventArgs, so any handler can stop the action.
        /// </summary>
        event Action<ISdxItemWrapper, CancelEventArgs> Opening;

        event Action<ISdxItemWrapper, CancelEventArgs> Sending;

        /// <summary>
        /// Replying and Forwarding also pass an object and a bool, which are given to handlers just
        /// as they were raised.
        /// </summary>
        event Action<ISdxItemWrapper, object, CancelEventArgs, bool> Replying;

        event Action<ISdxItemWrapper, object, CancelEventArgs, bool> Forwarding;

        /// <summary>
        /// Refresh the selected security classification id
        /// </summary>
        void RefreshDefaultSecurityClassificationId();

        /// <summary>
        /// Writes a raw message header. It is the general form of the typed header properties such
        /// as ClassificationId.
        /// </summary>
        void SetHeader(string header, string value);

        /// <summary>
        /// Sets whether the item is sent in TNEF form.
        /// </summary>
        void SetUseTnef(bool value);

        /// <summary>
        /// The flag says whether the parent message was switched, so that the reply can be set up
        /// to match it.
        /// </summary>
        void SetReply(bool parentMessageSwitched);

        void SetForward(bool parentMessageSwitched);

        /// <summary>
        /// Displays this instance.
        /// </summary>
        void Display();

        /// <summary>
        /// Saves this instance.
        /// </summary>
        void Save();

        void Send();

        /// <summary>
        /// Sends a copy and leaves this item as it is.
        /// </summary>
        void SendCopy();

        /// <summary>
        /// The largest message size the store accepts for submission, used to check the item before
        /// it is sent.
        /// </summary>
        long GetMaxSubmitMessageSize();

        /// <summary>
        /// Retrieves the guid attached to the message.
        /// </summary>
        /// <returns>Guid or null.</returns>
        Guid? GetMessageIdentifier();

        /// <summary>
        /// AddNotifier, AddRiskBasedProtection and UpdateRiskBasedProtection return an
        /// ISdxItemWrapper.
        /// </summary>
        ISdxItemWrapper AddNotifier();

        ISdxItemWrapper AddRiskBasedProtection();

        ISdxItemWrapper UpdateRiskBasedProtection();

        ComposeChangeMessage GetComposeChangeMessage();
    }
}
