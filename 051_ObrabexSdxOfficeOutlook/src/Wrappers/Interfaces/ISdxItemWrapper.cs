using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.OperationalModes;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using System;
using Microsoft.Office.Interop.Outlook;
using System.ComponentModel;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces
{
    /// <summary>
    /// Returns a bool for each attachment; its meaning is left to the caller that iterates.
    /// </summary>
    public delegate bool AttachmentCallBack(Microsoft.Office.Interop.Outlook.Attachment attachment);

    /// <summary>
    /// Defines the manipulation abilities for <see cref="MailItem"/>
    /// </summary>
    internal interface ISdxItemWrapper : Wrappers.Interfaces.ISdxWrapper, IAttachments, INotifyPropertyChanged, IMapiFieldUpdater
    {
        /// <summary>
        /// Raw Outlook recipients; the string properties below hold the address lines joined as
        /// text.
        /// </summary>
        Recipients Recipients { get; }

        string ToRecipients { get; set; }

        string CcRecipients { get; set; }

        string BccRecipients { get; set; }

        string Subject { get; set; }

        string HtmlBody { get; set; }

        string Body { get; set; }

        OlBodyFormat BodyFormat { get; set; }

        long Size { get; }

        string EntryId { get; }

        string Categories { get; set; }

        object Parent { get; }

        bool IsSent { get; }

        /// <summary>
        /// The item is being sent
        /// </summary>
        bool IsSendPressed { get; }

        /// <summary>
        /// Indicates whether the current item is a Reply email item.
        /// </summary>
        bool IsReply { get; }

        /// <summary>
        /// Indicates whether the current item is a Forward email item.
        /// </summary>
        bool IsForward { get; }

        /// <summary>
        /// Indicates whether the current item is an in-line-response item.
        /// </summary>
        bool IsInlineRepsonse { get; set; }

        /// <summary>
        /// Maps to the Outlook read receipt flag.
        /// </summary>
        bool ReadReceiptRequested { get; set; }

        /// <summary>
        /// While true, wrapper events are not raised, for example during writes that the wrapper
        /// makes itself.
        /// </summary>
        bool ShouldSuppressEvents { get; set; }

        OlImportance Importance { get; set; }

        string ClassificationId { get; set; }

        /// <summary>
        /// Optional UTC bounds on when the message may be read; null means no bound.
        /// </summary>
        DateTime? NotBeforeUtc { get; set; }

        DateTime? NotAfterUtc { get; set; }

        /// <summary>
        /// Gets a value indicating whether a switch attachment is present and registered for the mail item
        /// </summary>
        bool HasSwitchAttachment { get; }

        /// <summary>
        /// Gets or sets a value indicating whether Switch is disabled for the item
        /// </summary>
        bool SwitchDisabledForItem { get; set; }

        /// <summary>
        /// Gets or sets the decrypted Switch Message associated with the MailItem
        /// </summary>
        DecryptedSwitchMessage DecryptedSwitchMessage { get; set; }

        /// <summary>
        /// Gets or sets the Encrypted Switch Message associated with the MailItem.
        /// </summary>
        EncryptedSwitchMessage EncryptedSwitchMessage { get; set; }

        /// <summary>
        /// Gets or sets the Draft Switch Message associated with the MailItem.
        /// </summary>
        DraftSwitchMessge DraftSwitchMessge { get; set; }

        Account SendUsingAccount { get; set; }

        AddressEntry Sender { get; set; }

        string RetrieveFromAddress();

        /// <summary>
        /// Underlying MAPI object for low-level property access.
        /// </summary>
        object MapiInterface { get; }

        IRiskBasedProtectionViewModel RiskBasedProtectionViewModel { get; }

        /// <summary>
        /// Handlers can cancel the open through CancelEventArgs.
        /// </summary>
        event System.Action<ISdxItemWrapper, System.ComponentModel.CancelEventArgs> Opening;

        /// <summary>
        /// SendResult lets handlers report the outcome of the send check.
        /// </summary>
        event System.Action<ISdxItemWrapper, SendResult> Sending;

        /// <summary>
        /// The bool argument marks whether the parent message was switched, as in SetReply.
        /// </summary>
        event System.Action<ISdxItemWrapper, object, System.ComponentModel.CancelEventArgs, bool> Replying;

        event System.Action<ISdxItemWrapper, object, System.ComponentModel.CancelEventArgs, bool> Forwarding;

        IRiskBasedProtection AddRiskBasedProtection();

        /// <summary>
        /// Sets the default security Classification Id to match the current default DEM info
        /// </summary>
        void RefreshDefaultSecurityClassificationId();

        /// <summary>
        /// Sets a DEM mime header on the current item
        /// </summary>
        /// <param name="header">Name of the DEM property</param>
        /// <param name="value">The value for the DEM property</param>
        void SetHeader(string header, string value);

        /// <summary>
        /// Sets whether the item is sent with TNEF encoding.
        /// </summary>
        void SetUseTnef(bool value);

        void SetIconIndex();

        /// <summary>
        /// parentMessageSwitched records whether the message being replied to was secured.
        /// </summary>
        void SetReply(bool parentMessageSwitched);

        void SetForward(bool parentMessageSwitched);

        void SetBodyFormat(int value);

        void Display();

        void Save();

        /// <summary>
        /// Sends the messages
        /// </summary>
        void Send();

        /// <summary>
        /// Sends a copy while the item itself stays in place.
        /// </summary>
        void SendCopy();

        /// <summary>
        /// Result is in bytes, comparable with Size.
        /// </summary>
        long GetMaxSubmitMessageSize();

        string BuildMimeHeader();

        void AddMapiTags(string[] tags);

        /// <summary>
        /// Checks the the mail item has the correct messagId for the switchmesaage
        /// </summary>
        bool SwitchIdMatches { get; }

        string SenderEmailAddress();

        Send.Abstractions.ICategoriesAbstraction OutlookCategories { get; }

        /// <summary>
        /// Hard deletes the current item (as opposed to soft deletion which moves the item to "Deleted Items" folder).
        /// <remarks>
        /// Please note that the change is irreversible
        /// </remarks>
        /// </summary>
        void HardDelete();

        string[] ReadPersistentTags();

        /// <summary>
        /// ReadTags returns all tags; ReadPersistentTags only the stored ones.
        /// </summary>
        string[] ReadTags();

        string GetInternetMessageId();
    }
}
