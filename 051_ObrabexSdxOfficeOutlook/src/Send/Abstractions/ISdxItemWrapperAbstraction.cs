using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    /// <summary>
    /// Seam over ISdxItemWrapper for the send pipeline; UnderlyingWrapper reaches the real wrapper.
    /// </summary>
    internal interface ISdxItemWrapperAbstraction : IPipelineMailItem, IDisposable
    {
        IAttachmentViewModelAbstraction AttachmentsViewModel { get; }

        IDraftSwitchMessageAbstraction DraftSwitchMessage { get; set; }

        IDecryptedSwitchMessageAbstraction DecryptedSwitchMessage { get; set; }

        ISdxItemWrapper UnderlyingWrapper { get; }

        void SetIconIndex();

        string Categories { get; set; }

        string Subject { get; set; }

        void Save();

        DateTime? NotBeforeUtc { get; }

        DateTime? NotAfterUtc { get; }

        string ClassificationId { get; set; }

        string Body { get; set; }

        /// <summary>
        /// Body format as an int, unlike the OlBodyFormat enum on ISdxItemWrapper.
        /// </summary>
        int BodyFormat { get; }

        string HtmlBody { get; set; }

        /// <summary>
        /// Item size in bytes, to be compared with GetMaxSubmitMessageSize.
        /// </summary>
        long Size { get; }

        /// <summary>
        /// Gets or sets the Encrypted Switch Message associated with the wrapper.
        /// </summary>
        EncryptedSwitchMessage EncryptedSwitchMessage { get; set; }

        string RetrieveFromAddress();

        IRecipientsAbstraction Recipients { get; }

        /// <summary>
        /// Largest message the account accepts, checked before sending.
        /// </summary>
        long GetMaxSubmitMessageSize();

        /// <summary>
        /// expand controls whether recipient lists are expanded into the change message.
        /// </summary>
        IMailItemChange ComposedMessage(bool expand);

        void SetHeader(string header, string value);

        void UpdateMapiValue();

        /// <summary>
        /// Adds tags as MAPI properties; ReadPersistentTags reads back the stored ones.
        /// </summary>
        void AddMapiTags(string[] tags);

        string[] ReadPersistentTags();

        IEnumerable<string> AckTags { get; }

        string BuildMimeHeader();

        void SetBodyFormat(int value);

        bool IsSendPressed { get; }

        bool IsForward { get; }

        bool IsReply { get; }

        bool SidePanelVisible { get; }

        /// <summary>
        /// Indicates whether the current item is an in-line-response item.
        /// </summary>
        bool IsInlineResponse { get; }

        ICategoriesAbstraction OutlookCategories { get; }

        bool SwitchDisabledForItem { get; set; }

        /// <summary>
        /// True when the mail item's message id matches its secure message.
        /// </summary>
        bool SwitchIdMatches { get; }

        string SenderEmailAddress { get; }

        bool IsSent { get; }

        /// <summary>
        /// Hard deletes the current item (as opposed to soft deletion which moves the item to "Deleted Items" folder).
        /// <remarks>
        /// Please note that the change is irreversible
        /// </remarks>
        /// </summary>
        void HardDelete();

        /// <summary>
        /// Disposes an attachment via the provided attachment id.
        /// </summary>
        /// <param name="attachmentId">Id to dispose</param>
        void DisposeAttachment(Guid attachmentId);
    }
}
