using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
    using Obrabex.Sdx.Office.Outlook.SecureMail;
    using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

    using OutlookInterop = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Abstraction Layer to <see cref="ISdxItemWrapper"/> to help testability
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    internal class SdxItemWrapperAbstraction : ISdxItemWrapperAbstraction, IPipelineMailItem, IDisposable
    {
        /// <summary>
        /// Set once disposal has run, so repeated Dispose calls release the recipients only once.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// The attachment, message and recipient abstractions are built once here. Every other
        /// member forwards to the wrapper on each call and never caches a value.
        /// </summary>
        private SdxItemWrapperAbstraction(ISdxItemWrapper wrapper)
        {
            this.UnderlyingWrapper = wrapper;
            // The wrapper must also implement IAttachments. Otherwise this cast throws and no
            // instance is created.
            this.AttachmentsViewModel = AttachmentViewModelAbstraction.CreateWithModel(((IAttachments)wrapper).AttachmentsViewModel);
            // Captured at construction. Later reads return this abstraction until the setter
            // replaces it, not a fresh value from the wrapper.
            this.DraftSwitchMessage = DraftSwitchMessageAbstraction.CreateWithDraftSwitchMessage(wrapper.DraftSwitchMessge);
            this.DecryptedSwitchMessage = DecryptedSwitchMessageAbstraction.CreateWithDecryptedSwitchMessage(wrapper.DecryptedSwitchMessage);
            // This instance owns the recipients abstraction and releases its COM collection in
            // Dispose. It is the only member disposed there.
            this.Recipients = RecipientsAbstraction.CreateWithRecipients(wrapper.Recipients);
        }

        /// <summary>
        /// Gets the attachments view model.
        /// </summary>
        /// <value>
        /// The attachments view model.
        /// </value>
        public IAttachmentViewModelAbstraction AttachmentsViewModel { get; }

        /// <summary>
        /// Gets or sets the draft switch message.
        /// </summary>
        /// <value>
        /// The draft switch message.
        /// </value>
        public IDraftSwitchMessageAbstraction DraftSwitchMessage { get; set; }

        /// <summary>
        /// Gets the underlying wrapper.
        /// </summary>
        /// <value>
        /// The underlying wrapper.
        /// </value>
        public ISdxItemWrapper UnderlyingWrapper { get; }

        /// <summary>
        /// Sets the switch icon
        /// </summary>
        public void SetIconIndex()
        {
            this.UnderlyingWrapper.SetIconIndex();
        }

        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        public string Categories { get => this.UnderlyingWrapper.Categories; set => this.UnderlyingWrapper.Categories = value; }

        /// <summary>
        /// Gets or sets the decrypted switch message.
        /// </summary>
        /// <value>
        /// The decrypted switch message.
        /// </value>
        public IDecryptedSwitchMessageAbstraction DecryptedSwitchMessage { get; set; }

        /// <summary>
        /// Gets the recipients.
        /// </summary>
        /// <value>
        /// The recipients.
        /// </value>
        public IRecipientsAbstraction Recipients { get; }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save()
        {
            this.UnderlyingWrapper.Save();
        }

        /// <summary>
        /// Gets the not before UTC.
        /// </summary>
        /// <value>
        /// The not before UTC.
        /// </value>
        public DateTime? NotBeforeUtc => this.UnderlyingWrapper.NotBeforeUtc;

        /// <summary>
        /// Gets the not after UTC.
        /// </summary>
        /// <value>
        /// The not after UTC.
        /// </value>
        public DateTime? NotAfterUtc => this.UnderlyingWrapper.NotAfterUtc;

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject { get => this.UnderlyingWrapper.Subject; set => this.UnderlyingWrapper.Subject = value; }

        /// <summary>
        /// Gets or sets the classification unique identifier.
        /// </summary>
        /// <value>
        /// The classification unique identifier.
        /// </value>
        public string ClassificationId { get => this.UnderlyingWrapper.ClassificationId; set => this.UnderlyingWrapper.ClassificationId = value; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        public string Body { get => this.UnderlyingWrapper.Body; set => this.UnderlyingWrapper.Body = value; }

        /// <summary>
        /// Exposes the wrapper's body format as its numeric enum value. SetBodyFormat takes the
        /// same numbering.
        /// </summary>
        public int BodyFormat { get => (int)this.UnderlyingWrapper.BodyFormat; }

        /// <summary>
        /// No range check is done here; the value reaches the wrapper unchanged.
        /// </summary>
        public void SetBodyFormat(int value)
        {
            this.UnderlyingWrapper.SetBodyFormat(value);
        }

        /// <summary>
        /// Gets or sets the HTML body.
        /// </summary>
        /// <value>
        /// The HTML body.
        /// </value>
        public string HtmlBody { get => this.UnderlyingWrapper.HtmlBody; set => this.UnderlyingWrapper.HtmlBody = value; }

        /// <summary>
        /// Gets or sets the encrypted switch message.
        /// </summary>
        /// <value>
        /// The encrypted switch message.
        /// </value>
        public EncryptedSwitchMessage EncryptedSwitchMessage { get => this.UnderlyingWrapper.EncryptedSwitchMessage; set => this.UnderlyingWrapper.EncryptedSwitchMessage = value; }

        /// <summary>
        /// Gets a value indicating whether this instance has clicked send.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has clicked send; otherwise, <c>false</c>.
        /// </value>
        public bool IsSendPressed => this.UnderlyingWrapper.IsSendPressed;

        /// <summary>
        /// Gets a value indicating whether this instance is forward.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is forward; otherwise, <c>false</c>.
        /// </value>
        public bool IsForward => this.UnderlyingWrapper.IsForward;

        /// <summary>
        /// Gets a value indicating whether this instance is reply.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is reply; otherwise, <c>false</c>.
        /// </value>
        public bool IsReply => this.UnderlyingWrapper.IsReply;

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public long Size => this.UnderlyingWrapper.Size;

        /// <summary>
        /// Retrieves from address.
        /// </summary>
        /// <returns>The senders from address.</returns>
        public string RetrieveFromAddress()
        {
            return this.UnderlyingWrapper.RetrieveFromAddress();
        }

        /// <summary>
        /// Removes all attachments.
        /// </summary>
        public void RemoveAllAttachments()
        {
            ((IAttachments)this.UnderlyingWrapper).AttachmentsViewModel.RemoveAllAttachments();
        }

        /// <summary>
        /// Gets the maximum submit message size.
        /// </summary>
        /// <returns>Maximum submit message size</returns>
        public long GetMaxSubmitMessageSize()
        {
            return this.UnderlyingWrapper.GetMaxSubmitMessageSize();
        }

        /// <summary>
        /// Composeds the message
        /// </summary>
        /// <param name="expand">if set to <c>true</c> will append all the inline message in the change.</param>
        public IMailItemChange ComposedMessage(bool expand) => ((ISdxWrapper)this.UnderlyingWrapper).As<IRiskBasedProtection>().GetComposeChangeMessage(expand);

        /// <summary>
        /// Gets a value indicating whether this instance is side panel visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is side panel visible; otherwise, <c>false</c>.
        /// </value>
        public bool SidePanelVisible => ((ISdxWrapper)this.UnderlyingWrapper).As<IRiskBasedProtection>().SidePanelVisible;

        /// <summary>
        /// Gets a value indicating whether the current instance is an inline response.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is an inline response; otherwise, <c>false</c>.
        /// </value>
        public bool IsInlineResponse => this.UnderlyingWrapper.IsInlineRepsonse;

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <value>
        /// The categories.
        /// </value>
        public ICategoriesAbstraction OutlookCategories => this.UnderlyingWrapper.OutlookCategories;

        /// <summary>
        /// Creates from item.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        /// <returns></returns>
        public static SdxItemWrapperAbstraction CreateForWrapper(ISdxItemWrapper wrapper) => new SdxItemWrapperAbstraction(wrapper);

        /// <summary>
        /// Hards the delete.
        /// </summary>
        public void HardDelete()
        {
            this.UnderlyingWrapper.HardDelete();
        }

        /// <summary>
        /// Disposes the attachment.
        /// </summary>
        /// <param name="attachmentId">The attachment unique identifier.</param>
        public void DisposeAttachment(Guid attachmentId)
        {
            ((IAttachments)this.UnderlyingWrapper).AttachmentsViewModel.DisposeAttachment(attachmentId);
        }

        /// <summary>
        /// Gets or sets a value indicating whether [switch disabled for item].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [switch disabled for item]; otherwise, <c>false</c>.
        /// </value>
        public bool SwitchDisabledForItem { get => this.UnderlyingWrapper.SwitchDisabledForItem; set => this.UnderlyingWrapper.SwitchDisabledForItem = value; }

        /// <summary>
        /// Gets a value indicating whether [switch identifier matches].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [switch identifier matches]; otherwise, <c>false</c>.
        /// </value>
        public bool SwitchIdMatches => this.UnderlyingWrapper.SwitchIdMatches;

        /// <summary>
        /// Gets the sender email address.
        /// </summary>
        /// <value>
        /// The sender email address.
        /// </value>
        public string SenderEmailAddress => this.UnderlyingWrapper.SenderEmailAddress();

        /// <summary>
        /// Gets a value indicating whether this instance is sent.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is sent; otherwise, <c>false</c>.
        /// </value>
        public bool IsSent => this.UnderlyingWrapper.IsSent;

        /// <summary>
        /// Sets the header to the value for the item.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="value">The value.</param>
        public void SetHeader(string header, string value)
        {
            // Header name and value are forwarded unchanged, without validation.
            this.UnderlyingWrapper.SetHeader(header, value);
        }

        /// <summary>
        /// Updates the mapi value.
        /// </summary>
        public void UpdateMapiValue()
        {
            this.UnderlyingWrapper.UpdateMapiValue();
        }

        /// <summary>
        /// Adds the mapi tags.
        /// </summary>
        /// <param name="tags">The tags.</param>
        public void AddMapiTags(string[] tags)
        {
            // The array is passed through as is, including when it is null or empty.
            this.UnderlyingWrapper.AddMapiTags(tags);
        }

        /// <summary>
        /// Reads the tags.
        /// </summary>
        /// <returns></returns>
        public string[] ReadPersistentTags()
        {
            // These come from a different wrapper call than AckTags, which filters ReadTags for
            // entries whose lower-cased text ends in ".ack=yes". For example, "Policy.Ack=YES" is
            // kept and "Policy.ack=no" is dropped.
            return this.UnderlyingWrapper.ReadPersistentTags();
        }

        /// <summary>
        /// Gets the ack tags.
        /// </summary>
        /// <value>
        /// The ack tags.
        /// </value>
        public IEnumerable<string> AckTags => from x in this.UnderlyingWrapper.ReadTags() where (x.ToLower()).EndsWith(".ack=yes") select x;
        public string BuildMimeHeader()
        {
            return this.UnderlyingWrapper.BuildMimeHeader();
        }

        #region IDisposable Dispose

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The class declares no finalizer, so this matters only for a derived type that adds
            // one.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// Dispose of disposable objects.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Keeps Dispose idempotent, so the recipients are never disposed a second time.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // After this, Add on Recipients throws because the collection reference is
                    // cleared. UnderlyingWrapper itself is not disposed here.
                    this.Recipients.Dispose();
                }

                // Set even when disposing is false. A later Dispose(true) would then skip the
                // release, and only the public Dispose passes true.
                this.disposedValue = true;
            }
        }
        #endregion
    }
}
